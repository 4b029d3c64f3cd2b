/*
 * Lists three time spans, day, week and month, numbered 0 to 2.
 */
namespace Lanmeno.Beltaro.Server.Core.Models
{
    public enum Period
    {
        Day,
        Week,
        Month
    }
}
