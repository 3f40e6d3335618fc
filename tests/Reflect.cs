/*
 * Reflection helpers that read, write and call members by name whatever their access, on an
 * instance or, when given a Type, on its static members; Mouse raises protected mouse handlers as
 * real input would.
 */
using System.Reflection;
using System.Windows.Forms;

namespace NEMTicker.Tests
{
	/// <summary>
	///   Reaches the program's private members, as its own events and Main do.
	/// </summary>
	internal static class Reflect
	{
		private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		public static object Call(this object target, string method, params object[] args)
		{
			// A Type target is treated as static, so Invoke gets no instance; a name that is
			// missing or overloaded makes the lookup fail with an exception.
			return TypeOf(target).GetMethod(method, Any).Invoke(target is System.Type ? null : target, args);
		}

		public static T Get<T>(this object target, string member)
		{
			System.Type type = TypeOf(target);
			object owner = target is System.Type ? null : target;
			// Fields are tried before properties; lookup starts at the runtime type, so private
			// members declared on a base class are not found.
			FieldInfo field = type.GetField(member, Any);
			return (T)(field != null ? field.GetValue(owner) : type.GetProperty(member, Any).GetValue(owner));
		}

		public static void Set(this object target, string member, object value)
		{
			System.Type type = TypeOf(target);
			object owner = target is System.Type ? null : target;
			FieldInfo field = type.GetField(member, Any);
			if (field != null)
			{
				field.SetValue(owner, value);
			}
			else
			{
				type.GetProperty(member, Any).SetValue(owner, value);
			}
		}

		/// <summary>
		///   Raises a mouse event on a control as a click of the mouse would.
		/// </summary>
		public static void Mouse(this Control control, string onEvent, MouseButtons button, int x = 5, int y = 5, int delta = 0)
		{
			// The handler is looked up on Control, where the On methods are declared, and Invoke
			// dispatches to any override; each event reports a single click.
			typeof(Control).GetMethod(onEvent, Any).Invoke(control, new object[] {new MouseEventArgs(button, 1, x, y, delta)});
		}

		private static System.Type TypeOf(object target)
		{
			return target as System.Type ?? target.GetType();
		}
	}
}
