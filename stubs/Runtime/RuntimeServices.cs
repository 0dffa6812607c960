// Stand-in for Boo.Lang.Runtime.RuntimeServices (Boo runtime): the dynamic helpers that code converted from
// UnityScript calls for coercion, equality, truth tests, unboxing and string concatenation.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Boo.Lang.Runtime
{
	public static class RuntimeServices
	{
		/// <summary>Converts value to toType: null and values already of that type pass through; otherwise a user-defined
		/// conversion operator, an enum from its number, or Convert.ChangeType for IConvertible values (numbers, strings).</summary>
		public static object Coerce(object value, Type toType)
		{
			if (value == null || toType.IsInstanceOfType(value)) return value;
			var op = FindConversion(toType, value.GetType(), toType) ?? FindConversion(value.GetType(), value.GetType(), toType);
			if (op != null) return op.Invoke(null, new[] { value });
			if (toType.IsEnum && IsNumber(value)) return Enum.ToObject(toType, Convert.ToInt64(value, CultureInfo.InvariantCulture));
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(toType)) return Convert.ChangeType(value, toType, CultureInfo.InvariantCulture);
			throw new InvalidCastException("Cannot coerce " + value.GetType() + " to " + toType + ".");
		}

		static MethodInfo FindConversion(Type holder, Type from, Type to) =>
			holder.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m =>
				(m.Name == "op_Implicit" || m.Name == "op_Explicit") && to.IsAssignableFrom(m.ReturnType)
				&& m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));

		/// <summary>UnityScript `==` on untyped values: engine objects by the engine's equality (a destroyed one equals null),
		/// numbers by value across numeric types, anything else by Equals.</summary>
		public static bool EqualityOperator(object lhs, object rhs)
		{
			if ((lhs == null || lhs is UnityEngine.Object) && (rhs == null || rhs is UnityEngine.Object))
				return (UnityEngine.Object)lhs == (UnityEngine.Object)rhs;
			if (lhs == null || rhs == null) return false;
			if (IsNumber(lhs) && IsNumber(rhs))
				return IsIntegral(lhs) && IsIntegral(rhs)
					? Convert.ToDecimal(lhs, CultureInfo.InvariantCulture) == Convert.ToDecimal(rhs, CultureInfo.InvariantCulture)
					: Convert.ToDouble(lhs, CultureInfo.InvariantCulture) == Convert.ToDouble(rhs, CultureInfo.InvariantCulture);
			return lhs.Equals(rhs);
		}

		/// <summary>UnityScript truth test: null is false, bools as they are, numbers when non-zero, strings when non-empty,
		/// engine objects while they exist, any other object true.</summary>
		public static bool ToBool(object value)
		{
			switch (value)
			{
				case null: return false;
				case bool b: return b;
				case string s: return s.Length != 0;
				case UnityEngine.Object o: return o;
			}
			return !IsNumber(value) || Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
		}

		/// <summary>Unboxes a number (or bool) of any type to int; fractions are truncated.</summary>
		public static int UnboxInt32(object value) =>
			value is float || value is double || value is decimal ? (int)Convert.ToDouble(value, CultureInfo.InvariantCulture) : Convert.ToInt32(value, CultureInfo.InvariantCulture);

		public static string op_Addition(string lhs, string rhs) => string.Concat(lhs, rhs);

		public static string op_Addition(string lhs, object rhs) => string.Concat(lhs, rhs);

		static bool IsNumber(object v) => !(v is Enum) && Type.GetTypeCode(v.GetType()) is >= TypeCode.SByte and <= TypeCode.Decimal;

		static bool IsIntegral(object v) => Type.GetTypeCode(v.GetType()) is >= TypeCode.SByte and <= TypeCode.UInt64;
	}
}
