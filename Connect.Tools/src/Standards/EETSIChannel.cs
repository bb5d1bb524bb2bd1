/*
 * Lists the 15 ETSI UHF channels as kHz values, as ETSIFrequency reads them, together with a
 * channel-number enum and a subset of four channels. Channel n spans 200 kHz: lower limit 864800 +
 * 200n, main frequency 864900 + 200n, upper limit 865000 + 200n. Channel 7 thus centres on 866300.
 * The three enums line up only through their names and numbers.
 */
namespace Connect.Tools.Standards
{
    /// <summary>
    /// Each upper limit equals the next channel's lower limit; for example, 865200 closes channel 1
    /// and opens channel 2. These names are therefore aliases of one value, and ToString on such a
    /// value may give either name. Unknown (0) stands in for any value outside the list.
    /// </summary>
    public enum EETSIChannel : uint
    {
        Unknown = 0,
        Channel1FrequencyLowerLimit = 865000,
        Channel1MainFrequency = 865100,
        Channel1FrequencyHigherLimit = 865200,
        Channel2FrequencyLowerLimit = 865200,
        Channel2MainFrequency = 865300,
        Channel2FrequencyHigherLimit = 865400,
        Channel3FrequencyLowerLimit = 865400,
        Channel3MainFrequency = 865500,
        Channel3FrequencyHigherLimit = 865600,
        Channel4FrequencyLowerLimit = 865600,
        Channel4MainFrequency = 865700,
        Channel4FrequencyHigherLimit = 865800,
        Channel5FrequencyLowerLimit = 865800,
        Channel5MainFrequency = 865900,
        Channel5FrequencyHigherLimit = 866000,
        Channel6FrequencyLowerLimit = 866000,
        Channel6MainFrequency = 866100,
        Channel6FrequencyHigherLimit = 866200,
        Channel7FrequencyLowerLimit = 866200,
        Channel7MainFrequency = 866300,
        Channel7FrequencyHigherLimit = 866400,
        Channel8FrequencyLowerLimit = 866400,
        Channel8MainFrequency = 866500,
        Channel8FrequencyHigherLimit = 866600,
        Channel9FrequencyLowerLimit = 866600,
        Channel9MainFrequency = 866700,
        Channel9FrequencyHigherLimit = 866800,
        Channel10FrequencyLowerLimit = 866800,
        Channel10MainFrequency = 866900,
        Channel10FrequencyHigherLimit = 867000,
        Channel11FrequencyLowerLimit = 867000,
        Channel11MainFrequency = 867100,
        Channel11FrequencyHigherLimit = 867200,
        Channel12FrequencyLowerLimit = 867200,
        Channel12MainFrequency = 867300,
        Channel12FrequencyHigherLimit = 867400,
        Channel13FrequencyLowerLimit = 867400,
        Channel13MainFrequency = 867500,
        Channel13FrequencyHigherLimit = 867600,
        Channel14FrequencyLowerLimit = 867600,
        Channel14MainFrequency = 867700,
        Channel14FrequencyHigherLimit = 867800,
        Channel15FrequencyLowerLimit = 867800,
        Channel15MainFrequency = 867900,
        Channel15FrequencyHigherLimit = 868000,
    }

    /// <summary>
    /// Numbers match the ChannelN prefixes above, so channel 7 here pairs with
    /// Channel7MainFrequency by name, not by value.
    /// </summary>
    public enum EETSIChannelNumber
    {
        Channel1 = 1,
        Channel2 = 2,
        Channel3 = 3,
        Channel4 = 4,
        Channel5 = 5,
        Channel6 = 6,
        Channel7 = 7,
        Channel8 = 8,
        Channel9 = 9,
        Channel10 = 10,
        Channel11 = 11,
        Channel12 = 12,
        Channel13 = 13,
        Channel14 = 14,
        Channel15 = 15
    }

    /// <summary>
    /// Every third channel from 4, keeping the same numbers as EETSIChannelNumber, so a cast by
    /// integer value moves between the two enums.
    /// </summary>
    public enum EETSIHighPowerChannels
    {
        Channel4 = 4,
        Channel7 = 7,
        Channel10 = 10,
        Channel13 = 13,
    }
}
