/*
 * One bit per tracking service, so one mask can name several, e.g. Firebase | AppsFlyer is 6.
 */
using System;

[Flags]
public enum TrackerMask
{
    None = 0,
    DevToDev = 1 << 0,
    Firebase = 1 << 1,
    AppsFlyer = 1 << 2,
    Facebook = 1 << 3,
    Unity = 1 << 4,
}
