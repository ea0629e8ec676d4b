/*
 * Names update intervals from longest to shortest, with Never last.
 */
namespace Updater
{
    public enum UpdatePeriode
    {
        Yearly,
        Monthly,
        Weekly,
        Daily,
        Never,
    }
}
