using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DebugTools
{
    /// <summary>
    /// Class Attribute for controlling how the dumping of an object is to happen
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DumpClassAttribute : System.Attribute
    {
        public DumpClassAttribute()
        {
            IsEnumerable = false;
            ForceUseToString = false;
        }

        /// <summary>
        /// If true, will use the enumeration itertor to iterate items in the class.
        /// Setting this to false will override the GetEnumerator behavior.
        ///  Default:false
        /// </summary>
        public bool IsEnumerable { get; set; }

        /// <summary>
        /// Forces the debugger to use the ToString method for this object. No dumping will be performed.
        /// Default:false
        /// </summary>
        public bool ForceUseToString { get; set; }
    }

    /// <summary>
    /// Member attribute for controlling how
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DumpMemberAttribute : System.Attribute
    {
        public DumpMemberAttribute()
        {
            IsVisible = true;
            MemberName = null;
            IsEnumerable = false;
            ForceUseToString = false;
            EscapeString = false;
        }

        /// <summary>
        /// If false, will not show the member.
        ///  Default:true
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Name to show for this member. By default uses the field/property name
        /// </summary>
        public string MemberName { get; set; }

        /// <summary>
        /// If true, object will be enumerated with it's enumeration iterator.
        /// Setting to false, causes the behavior defined by the class attribute
        ///  Default:false
        /// </summary>
        public bool IsEnumerable { get; set; }

        /// <summary>
        /// Forces the debugger to use the ToString method for this object. No dumping will be performed.
        /// Default:false
        /// </summary>
        public bool ForceUseToString { get; set; }

        /// <summary>
        /// Escapes new lines and carriage returns in the output. Used in string dumping
        /// </summary>
        public bool EscapeString { get; set; }
    }

    /// <summary>
    /// Basic debug dumper
    /// </summary>
    public class DebugDumper
    {
        /// <summary>
        /// Shared by all dumps. DumpList resets it to 0 before each run.
        /// </summary>
        static int RecursionCount;



        static DumpClassAttribute GetDebugDumpClassAttribute(Type cls)
        {
            var attribs = cls.GetCustomAttributes(typeof(DumpClassAttribute), true);
            foreach (var attrib in attribs)
            {
                if (attrib is DumpClassAttribute)
                {
                    return (attrib as DumpClassAttribute);
                }
            }
            return null;
        }

        static DumpMemberAttribute GetDebugDumpAttribute(MemberInfo member)
        {
            var attribs = member.GetCustomAttributes(typeof(DumpMemberAttribute), true);
            foreach (var attrib in attribs)
            {
                if (attrib is DumpMemberAttribute)
                {
                    return (attrib as DumpMemberAttribute);
                }
            }
            return null;
        }

        static Dictionary<string, string> Enumerate(object o, string baseName)
        {
            RecursionCount++;

            //Force a dump at a reasonable depth.
            if (RecursionCount > 5)
            {
                // Past five nested levels this pauses an attached debugger, and the dump then
                // shows the object's ToString instead of descending further.
                System.Diagnostics.Debugger.Break();
                RecursionCount--;
                return new Dictionary<string, string> { { baseName, o.ToString() } };
            }

            //dictionary of member : value pairs
            var members = new Dictionary<string, string>();

            //Check for debug attributes
            DumpClassAttribute attribute = GetDebugDumpClassAttribute(o.GetType());

            // The order decides the output: collections first, then ForceUseToString, then every
            // instance field and property, public or not.
            var force = CheckForcedEnumerable(o.GetType());
            if (force || (attribute != null && attribute.IsEnumerable))
            {
                ProcessEnumerable(members, o, baseName);
            }
            else if (attribute != null && attribute.ForceUseToString)
            {
                //If custom toString was provided, use it. If toString has not been overridden, don't display anything.
                members.Add(baseName, o.ToString());
            }
            else
            {
                BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

                FieldInfo[] Fields = o.GetType().GetFields(bindingFlags);
                PropertyInfo[] Properties = o.GetType().GetProperties(bindingFlags);

                ProcessFields(o, baseName, members, Fields);
                ProcessProperties(o, baseName, members, Properties);
            }

            RecursionCount--;
            return members;
        }

        static bool CheckForcedEnumerable(Type type)
        {
            // Matched by full-name prefix, so only types whose full name starts this way are
            // forced. Dictionary entries print through KeyValuePair's ToString, e.g. "[a, 1]".
            if (type.FullName.StartsWith("System.Collections.Generic.List")) return true;
            if (type.FullName.StartsWith("System.Collections.Generic.Dictionary")) return true;
            if (type.IsArray) return true;
            return false;
        }

        static void ProcessProperties(object o, string baseName, Dictionary<string, string> members, PropertyInfo[] pi)
        {
            var ignoreList = o as IDebugDumpMask;

            foreach (PropertyInfo Property in pi)
            {
                var attrib = GetDebugDumpAttribute(Property) ?? new DumpMemberAttribute { MemberName = Property.Name, IsVisible = true };
                var debugAttribute = attrib;
                // An object implementing IDebugDumpMask shows a member only when GetMask returns
                // true for its name. Other objects show every member.
                var haveMask = ignoreList == null || ignoreList.GetMask(Property.Name);
                if (debugAttribute.IsVisible)
                {
                    if (haveMask)
                    {
                        // Indexed properties are read only when the member attribute sets
                        // IsEnumerable.
                        var argumentLength = Property.GetIndexParameters().Count();
                        if (argumentLength == 0 || (debugAttribute != null && debugAttribute.IsEnumerable))
                        {
                            try
                            {
                                // A getter's exception arrives wrapped in
                                // TargetInvocationException, and the member is then left out.
                                ProcessMember(members, debugAttribute, Property.Name, Property.GetValue(o, null), baseName);
                            }
                            catch (TargetInvocationException) { }
                            catch (TargetParameterCountException) { }
                        }
                    }
                }
            }
        }

        static void ProcessFields(object o, string baseName, Dictionary<string, string> members, FieldInfo[] fi)
        {
            var ignoreList = o as IDebugDumpMask;
            foreach (FieldInfo Field in fi)
            {
                // Without an attribute, only public fields show, which also hides the private
                // backing fields of auto-properties. Properties default to visible.
                var attrib = GetDebugDumpAttribute(Field) ?? new DumpMemberAttribute { MemberName = Field.Name, IsVisible = Field.IsPublic };
                var debugAttribute = attrib;

                var haveMask = ignoreList == null || ignoreList.GetMask(Field.Name);
                if (debugAttribute.IsVisible)
                {
                    if (haveMask)
                    {
                        try
                        {
                            ProcessMember(members, debugAttribute, Field.Name, Field.GetValue(o), baseName);
                        }
                        catch (TargetInvocationException) { }
                    }
                }
            }
        }


        static void ConcatSubMembers(Dictionary<string, string> members, Dictionary<string, string> subMembers)
        {
            foreach (var m in subMembers)
            {
                // Add throws if two members map to the same path, for example through a shared
                // MemberName.
                members.Add(m.Key, m.Value);
            }
        }


        static void ProcessMember(Dictionary<string, string> members, DumpMemberAttribute attribute, string memberName, object value, string baseName)
        {
            // Keys are full paths, such as "player : stats : [0]".
            var localName = string.Format("{0} : {1}", baseName, attribute.MemberName ?? memberName);
            if (value == null)
            {
                members.Add(localName, "<null>");
                return;
            }
            Type valueType = value.GetType();
            if (valueType.IsArray || attribute.IsEnumerable)
            {
                ProcessEnumerable(members, value, localName);
                return;
            }
            // Strings are tested before IsClass, so they print as text instead of being walked
            // member by member.
            if (valueType.IsValueType || valueType == typeof(string) || attribute.ForceUseToString)
            {
                members.Add(localName, attribute.EscapeString ? EscapeString(value.ToString()) : value.ToString());
            }
            else if (valueType.IsClass)
            {
                var subMembers = Enumerate(value, localName);
                ConcatSubMembers(members, subMembers);
            }
            else if (valueType.IsInterface)
            {
                members.Add(localName, valueType.ToString());
            }
        }

        static void ProcessEnumerable(Dictionary<string, string> members, object value, string name)
        {
            System.Collections.IEnumerable enumerable = value as System.Collections.IEnumerable;
            int i = 0;
            foreach (var subval in enumerable.Cast<object>())
            {
                // Elements are named by position as [0], [1] and so on. The value must implement
                // IEnumerable.
                var localName = string.Format("[{0}]", i);
                var valAttribute = (new DumpMemberAttribute { IsVisible = true, MemberName = localName });
                ProcessMember(members, valAttribute, localName, subval, name);
                i++;
            }
        }

        public static List<string> DumpList(object o, string baseName)
        {
            RecursionCount = 0;
            var members = Enumerate(o, baseName);
            // Keys are padded to the longest length plus one so the '=' signs line up. An object
            // yielding no members gives an empty list.
            var maxLength = members.Keys.Select(x => x.Length).DefaultIfEmpty(0).Max();
            return members.Select(x => string.Format("{0} = {1}", x.Key.PadRight(maxLength + 1), x.Value)).ToList();
        }


        public static string Dump(object o, string baseName)
        {
            var result = DumpList(o, baseName);
            string retval = "";
            for (var i = 0; i < result.Count; i++)
            {
                // Every line, the last one included, ends in "\n".
                retval += result[i] + "\n";
            }
            return retval;
        }

        /// <summary>
        /// Escapes control characters and newlines in a string.
        /// http://stackoverflow.com/a/15780009
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string EscapeString(string input)
        {
            var literal = new System.Text.StringBuilder();
            // The two strings pair up by position, so '\r' is written as a backslash followed by
            // 'r'. They must keep the same length and order.
            var hard_escapes = "\r\n\t\0\\";
            var hard_escape_replacements = "rnt0\\";

            foreach (char c in input)
            {
                int index = hard_escapes.IndexOf(c);
                if (index >= 0)
                {
                    literal.Append("\\" + hard_escape_replacements[index]);
                }
                else if (char.IsControl(c))
                {
                    // Other control characters become \x followed by four lowercase hex digits, so
                    // char 7 gives "\x0007".
                    literal.AppendFormat("\\x{0:x4}", (int)c);
                }
                else
                {
                    literal.Append(c);
                }
            }
            return literal.ToString();
        }
    }
}
