/*
 * Writes diagnostics to the debug listeners, dumps an object's public properties by reflection and
 * lists an enum type's values.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace RenteRen.Libs
{
    public static class Util
    {
        public static void Log(string s)
        {
            Debug.WriteLine(s);
        }

        /// <summary>
        /// Null is ignored. Each public property's name and value is logged. A getter that throws
        /// is caught as TargetInvocationException, and an indexer, which needs arguments, is caught
        /// as TargetParameterCountException. Any other exception reaches the caller.
        /// </summary>
        public static void ListElementProperties(Object e)
        {
            if (e is null) return;

            Log(e.GetType().ToString());
            PropertyInfo[] properties = e.GetType().GetProperties();
            foreach (PropertyInfo property in properties)
            {
                try
                {
                    Log(String.Format("(property {0} {1})",
                        property.Name,
                        property.GetValue(e)));
                } catch (TargetInvocationException ex)
                {
                    Util.Log(String.Format("(TargetInvocationException\n  (message {0})\n  (innermessage {1})\n  (property {2})\n  (type {3}))",
                        ex.Message,
                        ex.InnerException.Message,
                        property.Name,
                        property.PropertyType.Name));
                } catch (TargetParameterCountException ex)
                {
                    Log(String.Format("(TargetParameterCountException (property {0}) (message {1}))",
                        property.Name,
                        ex.Message));
                }
            }
        }

        /// <summary>
        /// The struct constraint cannot require an enum, so the check happens at run time. For
        /// example, GetEnumValues&lt;LicenseState&gt;() gives Invalid, Unauthorized, Authorized,
        /// Valid.
        /// </summary>
        public static T[] GetEnumValues<T>() where T : struct
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("GetValues<T> can only be called for types derived from System.Enum", "T");
            }
            return (T[])Enum.GetValues(typeof(T));
        }

        /// <summary>
        /// Logs the type and the message, then ToString, which also carries the stack trace and
        /// inner exceptions.
        /// </summary>
        public static void LogException(Exception ex)
        {
            Debug.WriteLine(String.Format("(exception\n  {0}\n  {1}\n  {2})",
                ex.GetType().ToString(),
                ex.Message,
                ex.ToString()));
        }
    }
}
