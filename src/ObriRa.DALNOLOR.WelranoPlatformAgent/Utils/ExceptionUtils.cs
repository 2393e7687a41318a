/*
 * Argument guards that throw when a required value is null or, for strings, blank.
 */
using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils
{
    public static class ExceptionUtils
    {
        public static void VerifyNotNull(object objectToVerify, string objectName)
        {
            if (objectToVerify == null)
            {
                // The single-string constructor of ArgumentNullException takes this whole text as
                // the parameter name.
                throw new ArgumentNullException(objectName + " must not be null!");
            }
        }

        public static void VerifyNotNullOrWhitespace(string objectToVerify, string objectName)
        {
            // Null is checked first, so a null string raises ArgumentNullException rather than
            // ArgumentException.
            VerifyNotNull(objectToVerify, objectName);
            if (string.IsNullOrWhiteSpace(objectToVerify))
            {
                throw new ArgumentException(objectName + " must not be empty or consist only of whitespace characters!");
            }
        }
    }
}
