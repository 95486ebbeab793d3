/*
 * Defines the tunable simulation values and stores each one in a mutable box looked up by type.
 * The indexer, GetValue/SetValue and the named properties all read and write the same dictionary,
 * so a change made through one is seen by the others. ApplyModifier adds to or multiplies a stored
 * value, and repeated applications compound.
 */
namespace Maskito.Model;

/// <summary>
/// Modifier JSON names its target parameter with these member names.
/// </summary>
public enum MosquitoParameterType
{
    EggTimeToLive,
    LarvaTimeToLive,
    PupaTimeToLive,
    MaleTimeToLive,
    FemaleTimeToLive,

    EggToLarvaRate,
    LarvaToPupaRate,
    PupaToAdultRate,
    MaleBirthRatio,

    NectarProductionPerDay,
    BloodProductionPerDay,

    MaleNectarConsumptionPerDay,
    FemaleNectarConsumptionPerDay,
    FemaleBloodConsumptionPerDay,

    BloodHarvestingRatio,
    BloodToEggRatio,

    MaxAvailableModifiers,
    ModifierSpawnChance,

    MaxBloodInBody,
    MinBloodInBody,
    BloodInBodyReplenishRate
}

public class MosquitoParameters
{
    /// <summary>
    /// Holds one entry for each enum member, all filled in the constructor, so lookups by a
    /// declared member never miss.
    /// </summary>
    private readonly Dictionary<MosquitoParameterType, ParameterValue> _parameters;

    public MosquitoParameters()
    {
        // Both productions start at zero, so any adult cohort shrinks to zero on its first step
        // until a modifier raises them. Rates of 1.0 pass every juvenile on to the next stage, and
        // time to live is counted in days.
        _parameters = new Dictionary<MosquitoParameterType, ParameterValue>()
        {
            { MosquitoParameterType.EggTimeToLive, new(5) },
            { MosquitoParameterType.LarvaTimeToLive, new(10) },
            { MosquitoParameterType.PupaTimeToLive, new(2) },
            { MosquitoParameterType.MaleTimeToLive, new(7) },
            { MosquitoParameterType.FemaleTimeToLive, new(30) },

            { MosquitoParameterType.EggToLarvaRate, new(1.0) },
            { MosquitoParameterType.LarvaToPupaRate, new(1.0) },
            { MosquitoParameterType.PupaToAdultRate, new(1) },
            { MosquitoParameterType.MaleBirthRatio, new(0.5) },

            { MosquitoParameterType.NectarProductionPerDay, new(0.0) },
            { MosquitoParameterType.BloodProductionPerDay, new(0.0) },

            { MosquitoParameterType.MaleNectarConsumptionPerDay, new(0.000002) },
            { MosquitoParameterType.FemaleNectarConsumptionPerDay, new(0.000002) },
            { MosquitoParameterType.FemaleBloodConsumptionPerDay, new(0.000002) },

            { MosquitoParameterType.BloodHarvestingRatio, new(0.2) },
            { MosquitoParameterType.BloodToEggRatio, new(0.00000001) },

            { MosquitoParameterType.MaxAvailableModifiers, new(6) },
            { MosquitoParameterType.ModifierSpawnChance, new(0.01) },

            { MosquitoParameterType.MaxBloodInBody, new(5) },
            { MosquitoParameterType.MinBloodInBody, new(3) },
            { MosquitoParameterType.BloodInBodyReplenishRate, new(0.01) },
        };
    }

    /// <summary>
    /// Looks up the entry and reads or overwrites its Value in place.
    /// </summary>
    public double this[MosquitoParameterType type]
    {
        get => _parameters[type].Value;
        set => _parameters[type].Value = value;
    }

    public double GetValue(MosquitoParameterType type) => _parameters[type].Value;
    public void SetValue(MosquitoParameterType type, double value) => _parameters[type].Value = value;

    public double EggTimeToLive { get => this[MosquitoParameterType.EggTimeToLive]; set => this[MosquitoParameterType.EggTimeToLive] = value; }
    public double LarvaTimeToLive { get => this[MosquitoParameterType.LarvaTimeToLive]; set => this[MosquitoParameterType.LarvaTimeToLive] = value; }
    public double PupaTimeToLive { get => this[MosquitoParameterType.PupaTimeToLive]; set => this[MosquitoParameterType.PupaTimeToLive] = value; }
    public double MaleTimeToLive { get => this[MosquitoParameterType.MaleTimeToLive]; set => this[MosquitoParameterType.MaleTimeToLive] = value; }
    public double FemaleTimeToLive { get => this[MosquitoParameterType.FemaleTimeToLive]; set => this[MosquitoParameterType.FemaleTimeToLive] = value; }

    public double EggToLarvaRate { get => this[MosquitoParameterType.EggToLarvaRate]; set => this[MosquitoParameterType.EggToLarvaRate] = value; }
    public double LarvaToPupaRate { get => this[MosquitoParameterType.LarvaToPupaRate]; set => this[MosquitoParameterType.LarvaToPupaRate] = value; }
    public double PupaToAdultRate { get => this[MosquitoParameterType.PupaToAdultRate]; set => this[MosquitoParameterType.PupaToAdultRate] = value; }
    public double MaleBirthRatio { get => this[MosquitoParameterType.MaleBirthRatio]; set => this[MosquitoParameterType.MaleBirthRatio] = value; }

    public double MaxAvailableModifiers { get => this[MosquitoParameterType.MaxAvailableModifiers]; set => this[MosquitoParameterType.MaxAvailableModifiers] = value; }
    public double ModifierSpawnChance { get => this[MosquitoParameterType.ModifierSpawnChance]; set => this[MosquitoParameterType.ModifierSpawnChance] = value; }

    /// <summary>
    /// Truncates toward zero, so a lifespan multiplied to 7.9 gives cohorts 7 days. Any other stage
    /// value gets 0, and such a cohort transitions on its first step.
    /// </summary>
    public int GetActiveTimeToLive(MosquitoStage stage) => stage switch
    {
        MosquitoStage.Egg => (int)EggTimeToLive,
        MosquitoStage.Larva => (int)LarvaTimeToLive,
        MosquitoStage.Pupa => (int)PupaTimeToLive,
        MosquitoStage.Male => (int)MaleTimeToLive,
        MosquitoStage.Female => (int)FemaleTimeToLive,
        _ => 0,
    };

    /// <summary>
    /// Add adds the value, and any other operation multiplies. A multiply by 1.5 on a lifespan of
    /// 30 gives 45; an add of 0.01 to a production of 0 gives 0.01.
    /// </summary>
    public void ApplyModifier(RatioModifier modifier)
    {
        if (modifier.Op == RatioModifierOperation.Add) _parameters[modifier.ParameterType].Value += modifier.Value;
        else _parameters[modifier.ParameterType].Value *= modifier.Value;
    }
}
