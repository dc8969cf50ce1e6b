using GameSaveSyncerCore.Models;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Game_Save_Syncer.GameSaveSyncerRestAPI
{
    /// <summary>
    /// <para>
    /// Used to communicate with the GameSaveSyncer database located in my home computer.
    /// With that being said, this is communicating from one machine IP address to another.
    /// </para>
    /// <para>
    /// This calls the GameSaveSyncer REST API that connects to SQLite and pulls the needed data.
    /// </para>
    /// </summary>
    public static partial class GameSaveSyncerRestAPIController
    {
        /// <summary>
        /// Returns the game the server sends back, or null when the status is not a success or any
        /// exception is thrown; callers must treat null as "not added".
        /// </summary>
        public static async Task<Game?> AddGame(Game game)
        {
            Game? addedGame = null;
            try
            {
                // The endpoint name is appended to baseUrl and GameUrl, so the final path is
                // "/Games/AddNewGame".
                var url = baseUrl + GameUrl + "AddNewGame";
                using var client = new HttpClient();
                client.BaseAddress = new Uri(url);
                // A one minute limit, so an unreachable server makes the await throw and lands in
                // the catch below instead of hanging.
                client.Timeout = TimeSpan.FromMinutes(1);
                // The body is the whole Game as JSON, so the JsonProperty names on Game and
                // GameSaveLocation are the field names the server receives.
                var stringContent = new StringContent(JsonConvert.SerializeObject(game), Encoding.UTF8, "application/json");
                using var response = await client.PostAsync(url, stringContent);
                if (response.IsSuccessStatusCode)
                {
                    // Blocks on the content stream with Result inside an async method; a read
                    // failure here is still caught by the catch below.
                    using StreamReader reader = new StreamReader(response.Content.ReadAsStreamAsync().Result);
                    addedGame = JsonConvert.DeserializeObject<Game>(reader.ReadToEnd());
                }
                else
                    Console.WriteLine("Adding game failed");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return addedGame;
        }
    }
}
