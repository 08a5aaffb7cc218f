using System;
using System.IO;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Utility Collection.
    /// Miscelanious functions used throughout various SubSystem
    /// </summary>
    internal static class Utility
    {
        /// <summary>
        /// Clears the read only attribute and makes a file writable
        /// </summary>
        /// <param name="filePath">Path of the file for which the read only attribute needs to be cleared</param>
        public static void ClearReadOnlyAttribute(string filePath)
        {
            // Setting Attributes on a missing file throws FileNotFoundException.
            FileInfo file = new FileInfo(filePath);

            // Regardless of whether the file is readonly or not set the attributes to remove ReadOnly flag
            // Since the Bit wise operator is used, it will not change any flag that is not ReadOnly
            file.Attributes &= ~FileAttributes.ReadOnly;
        }

        /// <summary>
        /// Disposable helper function to dispose and clear the value out
        /// </summary>
        /// <typeparam name="T">Generic type parameter that must implement IDisposable</typeparam>
        /// <param name="value">Value to be disposed, if must implement IDisposable, if value is null it will be set to default(T)</param>
        public static void DisposeAndClear<T>(ref T value) where T : IDisposable
        {
            // For a value type T the null test always passes, so a struct is disposed and reset on
            // every call. If Dispose throws, the caller's variable keeps the old value.
            if (value != null)
            {
                value.Dispose();
                value = default(T);
            }
        }

        /// <summary>
        /// Disposable helper function to set a value by first disposing and then clearing the old value out
        /// </summary>
        /// <typeparam name="T">
        /// Generic type parameter that must implement IDisposable
        /// </typeparam>
        /// <param name="value">
        /// Field or variable to be set, if it implements IDisposable and variable is not null then it will be disposed and cleared out 
        /// to default before the newValue is assigned.
        /// </param>
        /// <param name="newValue">Value to be assigned to the variable</param>
        public static void DisposeAndSet<T>(ref T value, T newValue) where T : IDisposable
        {
            // newValue is stored even when the old value was null. Passing the current value as
            // newValue disposes it and then stores it again.
            if (value != null)
            {
                value.Dispose();
                value = default(T);
            }
            value = newValue;
        }
    }
}
