/*
 * Plain classes shaped to receive a nested JSON membership response. The root holds a Data node.
 * Its attributes carry payment, pledge and contact details, and its relationships point to
 * address, card, creator, patron and reward entries.
 */
using Newtonsoft.Json;
using System;

namespace GameSaveSyncerCore.Models
{
    public class Patreon
    {
        /// <summary>
        /// The lower-case property names are the JSON keys themselves, so no JsonProperty
        /// attributes are needed.
        /// </summary>
        public Data data { get; set; }
    }
    public class Address
    {
        /// <summary>
        /// Typed as object, so any JSON found here is kept without a fixed shape.
        /// </summary>
        public object data { get; set; }
    }
    public class Attributes
    {
        /// <summary>
        /// Amounts are whole cents, so 500 stands for 5.00.
        /// </summary>
        public int will_pay_amount_cents { get; set; }
        public string full_name { get; set; }
        public string patron_status { get; set; }
        public bool paused { get; set; }
        public DateTime last_charge_date { get; set; }
        public string last_charge_status { get; set; }
        public int pledge_amount_cents { get; set; }
        public DateTime pledge_relationship_start { get; set; }
        public string email { get; set; }
    }
    public class Card
    {
        public object data { get; set; }
    }
    public class Creator
    {
        public Data data { get; set; }
        public Links links { get; set; }
    }
    /// <summary>
    /// Reused at every level, so creator, patron and reward nodes share this shape with their own
    /// attributes and relationships.
    /// </summary>
    public class Data
    {
        public Attributes attributes { get; set; }
        public string id { get; set; }
        public Relationships relationships { get; set; }
        public string type { get; set; }
    }
    public class Links
    {
        public string related { get; set; }
    }
    public class Patron
    {
        public Data data { get; set; }
        public Links links { get; set; }
    }

    public class Relationships
    {
        public Address address { get; set; }
        public Card card { get; set; }
        public Creator creator { get; set; }
        public Patron patron { get; set; }
        public Reward reward { get; set; }
    }
    public class Reward
    {
        public Data data { get; set; }
        public Links links { get; set; }
    }

}
