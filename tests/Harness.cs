/*
 * Gives tests reflection access, by name, to any instance or static member, public or not. The
 * assembly attribute runs the tests one at a time, because they share ConnectForm.ConfigPath and
 * scan Application.OpenForms.
 */
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModbusSpecialUtility.Tests
{
    /// <summary>Reaches the forms' private members as the program's own events do.</summary>
    internal static class Harness
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, All).Invoke(target, args);
        }

        public static T Get<T>(object target, string name)
        {
            return (T) target.GetType().GetField(name, All).GetValue(target);
        }
    }
}
