/*
 * Simulates a mosquito colony one day at a time, tracking cohorts by life stage and days left to
 * live. StepADay takes the cohorts out of CounterByTimeToLive and feeds the adults from that day's
 * nectar and blood production. Harvested blood goes to storage and the rest becomes eggs, then
 * each cohort is aged or promoted and the per-stage totals are rebuilt. The same step refreshes
 * the modifier offers and tops up BloodInBody. ApplyModifier changes the shared
 * MosquitoParameters, which every later step and every Add call reads.
 */
using System.Collections.Concurrent;

namespace Maskito.Model;

public class GameState
{
    public bool HadBlood { get; set; } = false;
    public bool HadBloodProduction { get; set; } = false;
    public bool HadNectarProduction { get; set; } = false;
    public long DayCounter { get; set; }
    public int FirstUnconsumedModifierIndex { get; set; }
    public double BloodStorage { get; set; }
    public double BloodInBody { get; set; }

    public IReadOnlyList<RatioModifier> ParaModifiers => Modifiers.ModifiersInOrder;
    /// <summary>
    /// Purchased level per entry, indexed the same way as ParaModifiers and sized once from the
    /// static list.
    /// </summary>
    public int[] ModifierLevels { get; } = new int[Modifiers.ModifiersInOrder.Count];

    public MosquitoParameters Parameters { get; } = new();
    /// <summary>
    /// Cohorts keyed by stage and remaining days. The struct key compares both fields, so animals
    /// with the same stage and days left merge into one counter.
    /// </summary>
    public ConcurrentDictionary<StageCounterKey, StageCounter> CounterByTimeToLive { get; } = [];
    /// <summary>
    /// Per-stage totals indexed by (int)stage. This is a cache that StepADay resets and rebuilds
    /// from CounterByTimeToLive.
    /// </summary>
    public List<StageCounter> CounterByStage { get; } = [];
    public List<ModifierInstance> AvailableModifiers { get; } = [];

    private Random random = new();

    public GameState()
    {
        // initialize the stage counter list
        for (int i = 0; i <= (int)MosquitoStage.Female; i++)
        {
            CounterByStage.Add(new StageCounter());
        }
        // Starts full, at 5 with the default parameters.
        BloodInBody = Parameters[MosquitoParameterType.MaxBloodInBody];
    }

    public double RequiredBloodPerDay => GetCounter(MosquitoStage.Female) * Parameters[MosquitoParameterType.FemaleBloodConsumptionPerDay];
    public double RequiredNectarPerDay => GetCounter(MosquitoStage.Male) * Parameters[MosquitoParameterType.MaleNectarConsumptionPerDay];

    /// <summary>
    /// Gives newcomers the full current time to live, so a modifier that changed a lifespan applies
    /// only to later arrivals. The total is bumped as well, so GetCounter stays current between
    /// steps.
    /// </summary>
    public void Add(MosquitoStage stage, double count)
    {
        StageCounterKey key = new()
        {
            Stage = stage,
            TimeToLive = Parameters.GetActiveTimeToLive(stage),
        };

        CounterByTimeToLive.AddOrUpdate(key,
            (key) => new StageCounter { Counter = count },
            (key, value) =>
            {
                value.Counter += count;
                return value;
            });

        CounterByStage[(int)stage].Counter += count;
    }

    public double GetCounter(MosquitoStage stage) => CounterByStage[(int)stage].Counter;

    public void StepADay()
    {
        double nectar = Parameters[MosquitoParameterType.NectarProductionPerDay];
        double blood = Parameters[MosquitoParameterType.BloodProductionPerDay];

        // Iterates a snapshot of the cohorts, taken out all at once, so a cohort re-added one day
        // older or a newborn never merges into a cohort that has not aged yet today.
        var cohorts = CounterByTimeToLive.ToList();
        CounterByTimeToLive.Clear();
        cohorts.ForEach((kv) =>
        {
            var key = kv.Key;
            var value = kv.Value;

            switch (key.Stage)
            {
                // Nectar is one pool drained by male and then female cohorts in whatever order the
                // snapshot lists them. With 0.00001 nectar left and 0.000002 per male, a cohort of
                // 10 shrinks to 5 and later cohorts get nothing.
                case MosquitoStage.Male:
                {
                    var maleNectarConsumptionPerDay = Parameters[MosquitoParameterType.MaleNectarConsumptionPerDay];
                    double maleNectarConsumption = maleNectarConsumptionPerDay * value.Counter;
                    if (maleNectarConsumption > nectar)
                    {
                        value.Counter = RandomRound(nectar / maleNectarConsumptionPerDay);
                        nectar = 0;
                    }
                    else
                    {
                        nectar -= maleNectarConsumption;
                    }
                    break;
                }
                case MosquitoStage.Female:
                {
                    var femaleNectarConsumptionPerDay = Parameters[MosquitoParameterType.FemaleNectarConsumptionPerDay];

                    var bloodStorageRatio = Parameters[MosquitoParameterType.BloodHarvestingRatio];
                    var femaleBloodPerDay = Parameters[MosquitoParameterType.FemaleBloodConsumptionPerDay];

                    double femaleBloodConsumption = femaleBloodPerDay * value.Counter;
                    // When blood runs short, a randomly rounded share feeds on blood and the rest
                    // try nectar. If nectar also runs out, only those who fed survive, and the
                    // cohort's blood use is capped at what was left.
                    if (femaleBloodConsumption > blood)
                    {
                        var femalesWhoCouldFeedOnBlood = RandomRound(blood / femaleBloodPerDay);
                        var femalesFeedingOnNectar = value.Counter - femalesWhoCouldFeedOnBlood;
                        var femaleNectarConsumption = femaleNectarConsumptionPerDay * femalesFeedingOnNectar;
                        if (femaleNectarConsumption > nectar)
                        {
                            var femalesWhoFedOnNectar = RandomRound(nectar / femaleNectarConsumptionPerDay);
                            nectar = 0;
                            value.Counter = femalesWhoCouldFeedOnBlood + femalesWhoFedOnNectar;
                        }
                        else
                        {
                            nectar -= femaleNectarConsumption;
                        }

                        femaleBloodConsumption = blood;
                    }

                    // Banks BloodHarvestingRatio of the blood drunk and removes the females whose
                    // meal was banked. For example, at 0.2 with blood for 10 females,
                    // Math.Floor(2) females are removed. The remaining 80% is divided by
                    // BloodToEggRatio and rounded up into new eggs.
                    double UpdateBlood(double blood)
                    {
                        double bloodHarvested = blood * bloodStorageRatio;
                        value.Counter -= Math.Floor(bloodHarvested / femaleBloodPerDay);
                        BloodStorage += bloodHarvested;
                        double eggsProduced = Math.Ceiling((blood - bloodHarvested) / Parameters[MosquitoParameterType.BloodToEggRatio]);
                        Add(MosquitoStage.Egg, eggsProduced);

                        return blood - bloodHarvested;
                    }

                    UpdateBlood(femaleBloodConsumption);

                    // Shrinks the shared blood pool so later female cohorts only see what is left.
                    blood -= femaleBloodConsumption;
                    break;
                }
            }

            // A cohort with more than a day left is re-added one day younger and merges with any
            // cohort already there. Otherwise juveniles advance at their stage rate, and adult
            // cohorts are dropped.
            if (key.TimeToLive > 1)
            {
                StageCounterKey nKey = new()
                {
                    Stage = key.Stage,
                    TimeToLive = key.TimeToLive - 1
                };
                CounterByTimeToLive.AddOrUpdate(nKey, (k) => value, (k, v) =>
                {
                    v.Counter += value.Counter;
                    return v;
                });
            }
            else
            {
                // handle stage transition
                switch (key.Stage)
                {
                    case MosquitoStage.Egg:
                        Add(MosquitoStage.Larva, RandomRound(value.Counter * Parameters.EggToLarvaRate));
                        break;
                    case MosquitoStage.Larva:
                        Add(MosquitoStage.Pupa, RandomRound(value.Counter * Parameters.LarvaToPupaRate));
                        break;
                    case MosquitoStage.Pupa:
                        {
                            double newAdult = RandomRound(value.Counter * Parameters.PupaToAdultRate);
                            // Splits the adults with a randomly rounded male share. For example, 9
                            // adults at 0.5 give 4 or 5 males, and the rest become females.
                            double newMale = RandomRound(newAdult * Parameters.MaleBirthRatio);
                            double newFemale = newAdult - newMale;
                            Add(MosquitoStage.Male, newMale);
                            Add(MosquitoStage.Female, newFemale);
                        }
                        break;
                }
            }
        });

        for (int i = 0; i < CounterByStage.Count; i++)
        {
            // Increments made by Add during the step are discarded here and recounted from the
            // dictionary.
            CounterByStage[i].Counter = 0;
        }

        // recalculate stage counts
        foreach (var (key, value) in CounterByTimeToLive)
        {
            CounterByStage[(int)key.Stage].Counter += value.Counter;
        }

        // generate modifiers
        int index = FirstUnconsumedModifierIndex;
        AvailableModifiers.Clear();
        // Offers, in cost order, up to MaxAvailableModifiers entries that still have levels left.
        // The scan starts at the first entry not yet fully bought, and each offer is priced at
        // that entry's current level.
        while (AvailableModifiers.Count < Parameters.MaxAvailableModifiers && index < ParaModifiers.Count)
        {
            if (ModifierLevels[index] < ParaModifiers[index].Levels)
            {
                var newInstance = ParaModifiers[index].GetInstanceAtLevel(ModifierLevels[index], index);
                AvailableModifiers.Add(newInstance);
            }
            index++;
        }

        // replenish blood in body
        if (BloodInBody < Parameters[MosquitoParameterType.MaxBloodInBody])
        {
            BloodInBody += Parameters[MosquitoParameterType.BloodInBodyReplenishRate];
            if (BloodInBody > Parameters[MosquitoParameterType.MaxBloodInBody])
            {
                BloodInBody = Parameters[MosquitoParameterType.MaxBloodInBody];
            }
        }

        DayCounter++;
        // These flags only ever switch from false to true.
        HadBlood |= BloodStorage > 0;
        HadBloodProduction |= Parameters[MosquitoParameterType.BloodProductionPerDay] > 0;
        HadNectarProduction |= Parameters[MosquitoParameterType.NectarProductionPerDay] > 0;
    }

    /// <summary>
    /// Applies one level of the entry to the parameters. It then moves the cursor past fully bought
    /// entries from the front, stopping at the first one that still has levels.
    /// </summary>
    public void ApplyModifier(int index)
    {
        Parameters.ApplyModifier(ParaModifiers[index]);
        ModifierLevels[index]++;
        index = FirstUnconsumedModifierIndex;
        while (index < ModifierLevels.Length && ModifierLevels[index] == ParaModifiers[index].Levels)
        {
            index++;
        }
        FirstUnconsumedModifierIndex = index;
    }

    /// <summary>
    /// Rounds down or up with equal chance whatever the fraction, so 2.9 gives 2 or 3. Whole
    /// numbers come back unchanged.
    /// </summary>
    private double RandomRound(double value)
    {
        if (random.Next(2) == 0)
        {
            return Math.Floor(value);
        }
        else
        {
            return Math.Ceiling(value);
        }
    }
}
