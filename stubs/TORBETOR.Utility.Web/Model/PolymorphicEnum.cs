// Stand-in for the TORBETOR.Utility.Web library (not to be had here): an enum that other
// assemblies can extend with values of their own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TORBETOR.Utility.Web.Model.PolymorphicEnum
{
    /// <summary>
    /// Each value is a static field of TEnum (or of a subclass of the class that holds them),
    /// named after that field. A null value takes the next number in registration order.
    /// </summary>
    public class PolymorphicEnum<TValue, TEnum>
        where TValue : struct
        where TEnum : PolymorphicEnum<TValue, TEnum>, new()
    {
        private static readonly List<TEnum> RegisteredValues = new List<TEnum>();

        public TValue Value { get; private set; }

        public string Name { get; private set; }

        public static IReadOnlyList<TEnum> Values
        {
            get { lock (RegisteredValues) return RegisteredValues.ToList(); }
        }

        public static TEnum Register(TValue? value, [CallerMemberName] string name = null)
        {
            lock (RegisteredValues)
            {
                var registered = new TEnum
                {
                    Value = value ?? (TValue)Convert.ChangeType(RegisteredValues.Count, typeof(TValue)),
                    Name = name
                };
                RegisteredValues.Add(registered);
                return registered;
            }
        }

        public static bool TryParse(string name, bool ignoreCase, out TEnum value)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            value = Values.FirstOrDefault(v => string.Equals(v.Name, name, comparison));
            return value != null;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
