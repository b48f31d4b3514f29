/*
 * Holds fixed GUID identifiers for licensable features as static readonly fields, so callers test
 * for a feature by comparing against these shared values rather than against literal strings.
 */
using System;

namespace NormeRa.Licencing
{
    public static class Features
    {
        public static readonly Guid ExtraToolbarButtons = new Guid("a3efa3f7-9d76-425b-b2ad-19d27e2c6620");
        public static readonly Guid Archiving = new Guid("91660659-c553-47cf-9671-cc821211293f");
        public static readonly Guid CustomPriceLists = new Guid("89bf53d1-11e9-4f1b-8acd-c8f4e98d6206");
        public static readonly Guid MySql = new Guid("6a85833e-454c-4ecf-be2d-efc4779c96e0");
        public static readonly Guid GarretraExtraReports = new Guid("f353f045-8344-4f0d-ac33-ed64e551ff88");
    }
}
