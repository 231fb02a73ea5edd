/*
 * Maps a JSON body whose "data" array holds entries with the keys start_date, date, monthly and
 * currency, bound through Newtonsoft.Json JsonProperty names. Monthly stays text, as sent.
 */
using System;
using Newtonsoft.Json;

namespace quavelix.Data.Models
{
    public class MogoMonthlyData
    {
        [JsonProperty("data")]
        public Datum[] Data { get; set; }
    }

    public class Datum
    {
        [JsonProperty("start_date")]
        public DateTimeOffset StartDate { get; set; }

        [JsonProperty("date")]
        public DateTimeOffset Date { get; set; }

        [JsonProperty("monthly")]
        public string Monthly { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }
    }
}
