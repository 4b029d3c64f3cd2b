using System;

namespace Lanmeno.IxnoTo.Api.Extensions
{
    internal static class IProgressExtensions
    {
        /// <summary>
        /// Sends to the <see cref="IProgress{T}"/> an empty value of<typeparamref name="T"/> as <paramref name="progress"/>to hide the progress.
        /// </summary>
        public static void Hide<T>(this IProgress<T> progress)
        {
            // Receivers treat the default value of T as the signal to hide the progress display.
            progress.Report(default);
        }
    }
}
