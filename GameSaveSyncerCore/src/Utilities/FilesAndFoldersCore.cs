/*
 * Converts a byte count into bytes, kilobytes, megabytes or gigabytes, using binary powers of
 * 1024.
 */
using System;

namespace GameSaveSyncerCore.Utilities
{
    public static class FilesAndFoldersCore
    {
        /// <summary>
        /// Converts bytes to KB, MB or GB
        /// </summary>
        /// <param name="type">Can contain BY, KB, MB, GB</param>
        public static double ConvertSize(double bytes, string type)
        {
            try
            {
                // The unit codes match case-sensitively, and any unknown code returns the bytes
                // unchanged. For example, 3,145,728 with "MB" is divided by 1,048,576, which gives
                // 3.
                switch (type)
                {
                    case "BY":
                        return bytes;
                    case "KB":
                        return (bytes / 1024);
                    case "MB":
                        return (bytes / CalculateSquare(1024));
                    case "GB":
                        return (bytes / CalculateCube(1024));
                    default:
                        return bytes;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 0;
            }
        }

        public static double CalculateSquare(int number)
        {
            // Math.Pow works in double, so 1024 squared is exactly 1,048,576 with no int overflow.
            return Math.Pow(number, 2);
        }

        public static double CalculateCube(int number)
        {
            // 1024 cubed gives 1,073,741,824, the divisor used for GB.
            return Math.Pow(number, 3);
        }
    }
}
