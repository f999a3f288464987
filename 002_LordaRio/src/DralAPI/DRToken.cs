/*
 * Decodes a Base64 session token into a JSON payload and keeps its expiry, role and username in a
 * ParsedToken, then judges whether that session is still usable. Every setToken call pads and
 * re-parses the raw string, so m_token and m_parsed_token change together, and a malformed string
 * throws out of setToken. When the session has lapsed, refreshTokenAndShowMessage tells the user,
 * clears the parsed data and asks TokenAuthentificator for a new token up to three times, checking
 * each one through parseTokenOnce.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DralAPI
{
    public class DRToken
    {
        /// <summary>
        /// Raw token text; after formPayload it also carries any '=' padding added there.
        /// </summary>
        private string m_token;
        /// <summary>
        /// Replaced as a whole by each successful parse or by resetToken, so readers see either the
        /// last parsed token or a freshly created one.
        /// </summary>
        public ParsedToken m_parsed_token;

        /// <summary>
        /// Upper bound on prompts in refreshTokenAndShowMessage before it gives up.
        /// </summary>
        const int max_token_retrieval_attempts = 3;

        /// <summary>
        /// Parses at once, so a malformed token makes the constructor throw.
        /// </summary>
        public DRToken(string token)
        {
            this.setToken(token);
        }

        public void setToken(string token)
        {
            m_token = token;
            this.formPayload();
        }

        private ParsedToken resetToken()
        {
            m_parsed_token = new ParsedToken();
            return m_parsed_token;
        }

        private void formPayload()
        {
            // Base64 needs a length divisible by four; e.g. a 10-character token has remainder 2
            // and is padded to 12 with "==". The whole string is decoded as one Base64 block, with
            // no splitting on dots.
            if ((m_token.Length % 4) > 0)
            {
                m_token = m_token.PadRight(m_token.Length + 4 - m_token.Length % 4, '=');
            }
            // An empty string decodes to an empty array, which parsePayload turns into a token
            // with no fields filled in; this is how setToken(string.Empty) clears the session.
            byte[] decodedToken = Convert.FromBase64String(m_token);
            m_parsed_token = this.parsePayload(decodedToken);
        }
        
        private ParsedToken parsePayload(byte[] payload_to_parse)
        {
            ParsedToken token = new ParsedToken();
            if (payload_to_parse.Length != 0)
            {
                // Expects a top-level "exp" number in seconds and a "data" object holding "role"
                // and "username".
                JObject json_token = (JObject)JsonConvert.DeserializeObject(Encoding.UTF8.GetString(payload_to_parse));

                JObject json_data = ((IEnumerable<JToken>)json_token["data"]).Value<JObject>();
                // An empty "data" object is logged and yields the token without any fields filled
                // in.
                if (!json_data.HasValues)
                {
                    LordaRio.ServiceClasses.Logger.Log(LordaRio.ServiceClasses.LogType.Error, "Failed to parse JSON data. Array name: data", false);
                    return token;
                }

                token.exp_time = ((IEnumerable<JToken>)json_token["exp"]).Value<Int64>();
                token.user_role = ((IEnumerable<JToken>)json_data["role"]).Value<String>().ToString();
                token.username = ((IEnumerable<JToken>)json_data["username"]).Value<String>();
            }
            return token;
        }

        /*
        Returns true if:
        1) Username is not empty.
        2) User role is not empty.
        3) Its expiry time lies less than the session timeout in the past.
        */
        public bool isValid()
        {
            // Seconds since the Unix epoch in UTC, the same scale as exp.
            TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
            Int64 now_in_seconds = (Int64)t.TotalSeconds;

            const int SessionTimeoutInSeconds = 30 * 24 * 60 * 60; // 30 days
            // Example: exp 29 days ago gives 2,505,600 seconds, below 2,592,000, so the token
            // passes; 31 days ago fails. A future exp gives a negative difference and always
            // passes this part.
            return (!String.IsNullOrEmpty(m_parsed_token.username) && !String.IsNullOrEmpty(m_parsed_token.user_role) && now_in_seconds - m_parsed_token.exp_time < SessionTimeoutInSeconds);
        }

        private bool parseTokenOnce(String token)
        {
            if (token.Length == 0)
            {
                LordaRio.ServiceClasses.Logger.Log(LordaRio.ServiceClasses.LogType.Error, "Token is empty. Authentication Error.", false);
                // Clears the stored token before reporting failure.
                this.setToken(string.Empty);
                return false;
            }

            try
            {
                // setToken throws on bad Base64 or JSON; m_parsed_token then keeps its previous
                // value because the throw comes before it is reassigned.
                this.setToken(token);
            }
            catch (Exception)
            {
                LordaRio.ServiceClasses.Logger.Log(LordaRio.ServiceClasses.LogType.Error, "Malformed token. Authentication Error.", false);
                return false;
            }
            if (!this.isValid())
            {
                LordaRio.ServiceClasses.Logger.Log(LordaRio.ServiceClasses.LogType.Error, "Invalid token. Authentication Error.", false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns TokenRetrieved on the first token that parses and validates; an empty string
        /// from the prompt counts as a cancel and ends at once with TokenRetrievingFailed, as do
        /// three rejected tokens.
        /// </summary>
        public CheckErrorResult refreshTokenAndShowMessage()
        {
            LordaRio.ServiceClasses.Logger.Log(LordaRio.ServiceClasses.LogType.Warning, "Authentication Error Your session has timed out. Please login again.", false);
            System.Windows.Forms.MessageBox.Show("Your session has timed out. Please login again.", "Authentication Error", System.Windows.Forms.MessageBoxButtons.OK);
            // Clears the parsed data first so the expired session is not reused while prompting.
            this.resetToken();
            for (int i = 0; i < max_token_retrieval_attempts; ++i)
            {
                String token = LordaRio.UI.TokenAuthentificator.retrieveToken();
                if (token == String.Empty)
                {
                    this.setToken(token);
                    LordaRio.ServiceClasses.Logger.Log(LordaRio.ServiceClasses.LogType.Error, "Token retrieving was canceled", false);
                    return CheckErrorResult.TokenRetrievingFailed;
                }

                if (parseTokenOnce(token))
                {
                    return CheckErrorResult.TokenRetrieved;
                }
            }

            LordaRio.ServiceClasses.Logger.Log(LordaRio.ServiceClasses.LogType.Error, "Invalid token. Authentication Error. Your session has timed out. Please login again.", false);
            System.Windows.Forms.MessageBox.Show("Authentication failed. Please try login again.", "Authentication Error", System.Windows.Forms.MessageBoxButtons.OK);
            return CheckErrorResult.TokenRetrievingFailed;
        }

        private bool logoutAndRefreshToken()
        {
            LordaRio.ServiceClasses.Logger.Log(LordaRio.ServiceClasses.LogType.Info, "Logout procedure is called", false);
            this.resetToken();
            String token = LordaRio.UI.TokenAuthentificator.retrieveToken();
            if (token == String.Empty)
            {
                this.setToken(String.Empty);
                return false;
            }

            // The result is not used; validity is read again from m_parsed_token, which after a
            // malformed token is still the one set by resetToken.
            parseTokenOnce(token);
            if (!this.isValid())
            {
                LordaRio.ServiceClasses.Logger.Log(LordaRio.ServiceClasses.LogType.Info, "Invalid token. Authentication Error. Your session has timed out. Please login again.", false);
                System.Windows.Forms.MessageBox.Show("Authentication failed. Please try login again.", "Authentication Error", System.Windows.Forms.MessageBoxButtons.OK);
                return false;
            }

            return true;
        }
    }
}
