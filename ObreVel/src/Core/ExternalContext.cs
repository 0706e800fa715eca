using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Reflection;

namespace ObreVel.Core
{
    static class ExternalContext
    {
        private static readonly char[] ENTRIES_SEP = new char[] { '\n' };
        private static readonly char[] NAME_VALUE_SEP = new char[] { '\t' };

        /// <summary>
        /// Calling method of object by reflection
        /// </summary>
        /// <param name="obj">Calling object</param>
        /// <param name="name">Method name</param>
        /// <param name="argsStr">String of arguments of method, splitted to entries by \n (ENTRIES_SEP), splitted to name-value by \t (NAME_VALUE_SEP)</param>
        /// <returns>Method returns object</returns>
        public static object CallMethod(object obj, string name, string argsStr)
        {

            Dictionary<string, string> args = ParseArgs(argsStr);

            Type type = obj.GetType();
            MethodInfo mi = GetMethodInfo(type, name);

            if (mi != null)
            {
                ParameterInfo[] paramsInfo = mi.GetParameters();
                object[] par = new object[paramsInfo.Length];
                int ind = 0;
                foreach (ParameterInfo pi in paramsInfo)
                {
                    string svalue = args[pi.Name];
                    par[ind++] = ParseValue(pi.ParameterType, svalue);
                }
                return mi.Invoke(obj, par);
            }

            return null;
        }

        public static bool IsMethodExists(object obj, string name)
        {
            return !(GetMethodInfo(obj.GetType(), name) == null);
        }

        /// <summary>
        /// Returns method info of the property by reflection, first check for property
        /// </summary>
        /// <param name="type">Source type</param>
        /// <param name="name">Property name</param>
        /// <returns>Method info</returns>
        private static MethodInfo GetMethodInfo(Type type, string name)
        {
            PropertyInfo pi = type.GetProperty(name); // for properties also
            return pi != null ? pi.GetGetMethod() : type.GetMethod(name);
        }

        /// <summary>
        /// Parses the string to the desired type
        /// </summary>
        /// <param name="type">The target type</param>
        /// <param name="svalue">Value to be converted</param>
        /// <returns>Parsed value</returns>
        private static object ParseValue(Type type, string svalue)
        {

            object val = null;

            if (type == typeof(string))
            {
                return svalue;

            }
            else if (type == typeof(int))
            {
                int intValue = 0;
                int.TryParse(svalue, out intValue);
                val = intValue;

            }
            else if (type == typeof(bool))
            {
                bool boolValue = false;
                bool.TryParse(svalue, out boolValue);
                val = boolValue;

            }

            return val;
        }

        /// <summary>
        /// Build arguments dictionary by string parameters
        /// </summary>
        /// <param name="str">String parameters</param>
        /// <returns>Arguments dictionary</returns>
        private static Dictionary<string, string> ParseArgs(string str)
        {
            Dictionary<string, string> args = new Dictionary<string,string>();

            string[] entries = str.Split(ENTRIES_SEP, StringSplitOptions.RemoveEmptyEntries);
            foreach (string entry in entries)
            {
                string[] nv = entry.Split(NAME_VALUE_SEP, StringSplitOptions.RemoveEmptyEntries);
                if (nv.Length == 1)
                {
                    args.Add(nv[0], "");
                }
                else if (nv.Length > 1)
                {
                    args.Add(nv[0], nv[1]);
                }
            }
            return args;
        }

        /// <summary>
        /// Note: No support for methods with parameters of type different from <b>string</b>, <b>int</b> and <b>bool</b>
        /// </summary>
    }
}
