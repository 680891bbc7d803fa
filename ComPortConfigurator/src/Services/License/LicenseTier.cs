/*
 * Defines four license tiers, Trial through Enterprise, numbered zero to three.
 */
using System.Text.Json;
using System.Security.Cryptography;

namespace ComPortConfigurator.Services.License
{
    public enum LicenseTier
    {
        Trial,
        Basis,
        Pro,
        Enterprise
    }
}
