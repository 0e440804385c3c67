/*
 * Loads a list of named environments from JSON, either fetched over HTTP from a URI string or
 * given directly as text. Retrieve checks the URI, downloads the body synchronously by waiting on
 * the HttpClient task, then hands the text to Parse, which deserializes it with Newtonsoft.Json.
 * Problems are returned as Result values rather than thrown: a bad URI, a failed download and a
 * failed deserialization each produce a failure carrying a formatted message.
 */
namespace RENNOTIX.Editor.Services.Online.Implementation
{
    using RENNOTIX.Tools.Base;

    using Newtonsoft.Json;

    using System;
    using System.Collections.Generic;
    using System.Net.Http;

    public class OnlineVersionConfig
    {
        #region Error Handling

        /// <summary>
        /// Ends with a colon and no cause placeholder because it is passed to NestErrorInformation
        /// together with the Parse result.
        /// </summary>
        private const string COULD_NOT_RETRIEVE =
            "Retrieving OnlineVersionConfig from '{0}' FAILED: ";

        private const string COULD_NOT_RETRIEVE_DUE_TO =
            "Retrieving OnlineVersionConfig from '{0}' FAILED: {1}";

        /// <summary>
        /// The raw string fills both {0} slots, so the exception fills {1}.
        /// </summary>
        private const string COULD_NOT_PARSE_URI =
            "Retrieving OnlineVersionConfig from '{0}' FAILED: Parsing UriString '{0}' FAILED: '{1}'";

        private const string COULD_NOT_PARSE_JSON =
            "Parsing Json String FAILED: '{0}'\n Input:'{1}'";

        #endregion Error Handling

        public List<Environment> Versions { get; set; }

        #region Source

        public static Result<OnlineVersionConfig> Retrieve(string uriString)
        {
            G2Debug.AssertHasValue(uriString);

            Uri uri;
            try
            {
                uri = new Uri(uriString);
            }
            catch (UriFormatException e)
            {
                return (Result<OnlineVersionConfig>)Result.Failure(
                    COULD_NOT_PARSE_URI, uriString, e);
            }

            using (HttpClient webClient = new HttpClient())
            {
                // The request starts here, but its errors only surface when .Result is read inside
                // the try below, so they still reach that catch.
                var jsonStringTask = webClient.GetStringAsync(uri);

                try
                {
                    return Result.NestErrorInformation(
                        Parse(jsonStringTask.Result),
                        COULD_NOT_RETRIEVE, uri);
                }
                catch (Exception e)
                {
                    return (Result<OnlineVersionConfig>)Result.Failure(
                        COULD_NOT_RETRIEVE_DUE_TO, uri, e);
                }
            }
        }

        public static Result<OnlineVersionConfig> Parse(string jsonString)
        {
            G2Debug.AssertHasValue(jsonString);

            try
            {
                return Result.Success(JsonConvert.DeserializeObject<OnlineVersionConfig>(jsonString));
            }
            catch (Exception e)
            {
                return (Result<OnlineVersionConfig>)Result.Failure(COULD_NOT_PARSE_JSON, e, jsonString);
            }
        }

        #endregion Source
    }
}
