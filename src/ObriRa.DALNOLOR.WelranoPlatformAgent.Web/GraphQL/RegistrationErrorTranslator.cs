/*
 * Turns a registration reply's GraphQL errors into a single user message: first a fixed
 * not-authorized text, then the first error's own message, then a generic fallback.
 */
using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.GraphQL
{
    internal class RegistrationErrorTranslator
    {
        private const string Unauthorized = "This user is not authorized to register a gateway. Please log in as Simpati Online administrator!";
        private const string Unknown = "An unknown error occurred. Please contact support!";

        public string GetRegistrationErrorMessage(GraphQLError[] errors)
        {
            // An error that mentions Unauthorized in any case, or that has code FORBIDDEN, wins
            // wherever it sits in the array.
            foreach (GraphQLError e in errors)
            {
                if (e.Message != null && e.Message.Contains("Unauthorized", StringComparison.OrdinalIgnoreCase))
                {
                    return Unauthorized;
                }

                var errorCode = e?.Extensions?.Code;
                if ("FORBIDDEN".Equals(errorCode, StringComparison.OrdinalIgnoreCase))
                {
                    return Unauthorized;
                }
            }

            // If no error matched, only the first error's message is used; an empty array or a
            // blank first message gives the generic text.
            if (errors.Length > 0 && !string.IsNullOrWhiteSpace(errors[0].Message))
            {
                return errors[0].Message;
            }
            
            return Unknown;
        }
    }
}
