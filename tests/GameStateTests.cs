/*
 * Exercises GameState's day step directly, without the game window. Cohorts age through egg,
 * larva, pupa and adult, adults eat or starve, fed females lay eggs and give up a share of blood
 * to storage, and the body blood refills. Upgrade tests cover how the cheapest unbought levels are
 * offered, how buying applies an Add or Multiply to a parameter, and how fully bought upgrades
 * drop out of the offers.
 */
using Maskito.Model;
using Xunit;

namespace Maskito.Tests;

public class GameStateTests
{
    private static void Step(GameState state, int days)
    {
        for (int i = 0; i < days; i++) state.StepADay();
    }

    [Fact]
    public void EggsBecomeLarvaePupaeThenAdultsAfterTheirDays()
    {
        var state = new GameState();
        state.Add(MosquitoStage.Egg, 100);

        // Eggs last five days: still eggs after four steps, larvae on the fifth.
        Step(state, 4);
        Assert.Equal(100, state.GetCounter(MosquitoStage.Egg));
        Step(state, 1);
        Assert.Equal(0, state.GetCounter(MosquitoStage.Egg));
        Assert.Equal(100, state.GetCounter(MosquitoStage.Larva));
        // Ten more days turn larvae into pupae, and two after that turn pupae into adults split
        // evenly, 50 males and 50 females.
        Step(state, 10);
        Assert.Equal(100, state.GetCounter(MosquitoStage.Pupa));
        Step(state, 2);
        Assert.Equal(0, state.GetCounter(MosquitoStage.Pupa));
        Assert.Equal(50, state.GetCounter(MosquitoStage.Male));
        Assert.Equal(50, state.GetCounter(MosquitoStage.Female));

        // Eggs laid a day apart stay a day apart: no cohort merges into one that has not aged yet.
        var daily = new GameState();
        // Sixteen days carry the first egg through every stage; after each step, every cohort
        // keyed by time to live must still hold exactly one.
        for (int day = 0; day < 16; day++)
        {
            daily.Add(MosquitoStage.Egg, 1);
            daily.StepADay();
            Assert.All(daily.CounterByTimeToLive.Values, cohort => Assert.Equal(1, cohort.Counter));
        }
    }

    [Fact]
    public void FedFemalesLayEggsAndTheHarvestGoesToStorage()
    {
        var state = new GameState();
        // Production of 100 far exceeds the 8 L the females want, so blood is not the limit here.
        state.Parameters[MosquitoParameterType.BloodProductionPerDay] = 100;
        state.Parameters[MosquitoParameterType.FemaleBloodConsumptionPerDay] = 1;
        state.Parameters[MosquitoParameterType.BloodToEggRatio] = 0.5;
        state.Parameters[MosquitoParameterType.BloodHarvestingRatio] = 0.25;
        state.Add(MosquitoStage.Female, 8);

        state.StepADay();

        // 8 L drunk: 2 L harvested (taking 2 females), 6 L make 12 eggs.
        Assert.Equal(2, state.BloodStorage);
        Assert.Equal(6, state.GetCounter(MosquitoStage.Female));
        Assert.Equal(12, state.GetCounter(MosquitoStage.Egg));
        // HadBlood records that blood was drunk during this step.
        Assert.True(state.HadBlood);
    }

    [Fact]
    public void AdultsStarveDownToWhatBloodAndNectarFeed()
    {
        // With no feeding parameters set, every adult dies within one step.
        var unfed = new GameState();
        unfed.Add(MosquitoStage.Male, 10);
        unfed.Add(MosquitoStage.Female, 10);
        unfed.StepADay();
        Assert.Equal(0, unfed.GetCounter(MosquitoStage.Male));
        Assert.Equal(0, unfed.GetCounter(MosquitoStage.Female));

        var males = new GameState();
        // Four units of nectar at one per male keep four of ten alive.
        males.Parameters[MosquitoParameterType.MaleNectarConsumptionPerDay] = 1;
        males.Parameters[MosquitoParameterType.NectarProductionPerDay] = 4;
        males.Add(MosquitoStage.Male, 10);
        males.StepADay();
        Assert.Equal(4, males.GetCounter(MosquitoStage.Male));

        // Females without blood fall back on nectar: 3 drink blood, 4 feed on nectar.
        var females = new GameState();
        females.Parameters[MosquitoParameterType.FemaleBloodConsumptionPerDay] = 1;
        females.Parameters[MosquitoParameterType.FemaleNectarConsumptionPerDay] = 1;
        females.Parameters[MosquitoParameterType.BloodHarvestingRatio] = 0;
        females.Parameters[MosquitoParameterType.BloodProductionPerDay] = 3;
        females.Parameters[MosquitoParameterType.NectarProductionPerDay] = 4;
        females.Add(MosquitoStage.Female, 10);
        females.StepADay();
        // The three left over find no food and starve, leaving 7.
        Assert.Equal(7, females.GetCounter(MosquitoStage.Female));
    }

    [Fact]
    public void ShippedUpgradesLoadSortedAndFeedTheColony()
    {
        var modifiers = Modifiers.ModifiersInOrder;

        // Upgrades ship sorted by ascending cost.
        Assert.Equal(modifiers.Select(m => m.Cost).Order(), modifiers.Select(m => m.Cost));
        // Donating moves 2 L into storage: enough for both supplies.
        double supplies = modifiers
            .Where(m => m.Op == RatioModifierOperation.Add)
            .Where(m => m.ParameterType is MosquitoParameterType.BloodProductionPerDay or MosquitoParameterType.NectarProductionPerDay)
            .Sum(m => m.Cost);
        // Their total must be positive, yet no more than the 2 L a full donation yields.
        Assert.InRange(supplies, 0.01, 2);
    }

    [Fact]
    public void OffersAreTheCheapestAndBuyingAppliesTheUpgrade()
    {
        var state = new GameState();
        // With at most three offers, the first day step offers indices 0, 1 and 2, which are the
        // cheapest since the list is sorted by cost.
        state.Parameters.MaxAvailableModifiers = 3;
        state.StepADay();

        Assert.Equal([0, 1, 2], state.AvailableModifiers.Select(m => m.Index));

        // An Add with more than one level is chosen so that a next level can still be offered
        // after buying it.
        int add = state.ParaModifiers.ToList().FindIndex(m => m.Op == RatioModifierOperation.Add && m.Levels > 1);
        var addModifier = state.ParaModifiers[add];
        double before = state.Parameters[addModifier.ParameterType];
        state.ApplyModifier(add);
        Assert.Equal(before + addModifier.Value, state.Parameters[addModifier.ParameterType]);

        int multiply = state.ParaModifiers.ToList().FindIndex(m => m.Op == RatioModifierOperation.Multiply);
        var multiplyModifier = state.ParaModifiers[multiply];
        before = state.Parameters[multiplyModifier.ParameterType];
        state.ApplyModifier(multiply);
        // Multiply upgrades scale the current value instead of adding to it.
        Assert.Equal(before * multiplyModifier.Value, state.Parameters[multiplyModifier.ParameterType]);

        state.StepADay();
        var nextLevel = state.AvailableModifiers.Single(m => m.Index == add);
        // The bought level moves the offer to level 1, priced at 1.2 times the base cost.
        Assert.Equal(1, nextLevel.Level);
        Assert.Equal(addModifier.Cost * 1.2, nextLevel.Cost, 9);
    }

    [Fact]
    public void MaxedOutUpgradesAreNoLongerOffered()
    {
        var state = new GameState();
        void BuyAllLevels(int index)
        {
            for (int level = 0; level < state.ParaModifiers[index].Levels; level++) state.ApplyModifier(index);
        }

        BuyAllLevels(2);
        // Index 2 is maxed but index 0 is not, so the first unconsumed index stays 0.
        Assert.Equal(0, state.FirstUnconsumedModifierIndex);
        BuyAllLevels(0);
        Assert.Equal(1, state.FirstUnconsumedModifierIndex);
        BuyAllLevels(1);
        // Once 0 and 1 are maxed, the index skips the already-maxed 2 and lands on 3.
        Assert.Equal(3, state.FirstUnconsumedModifierIndex);

        state.StepADay();
        Assert.DoesNotContain(state.AvailableModifiers, m => m.Index < 3);
        // Offers then cover every remaining upgrade.
        Assert.Equal(state.ParaModifiers.Count - 3, state.AvailableModifiers.Count);
    }

    [Fact]
    public void BodyBloodRefillsEachDayUpToItsMaximum()
    {
        var state = new GameState();
        state.BloodInBody = 3;
        state.StepADay();
        // Body blood gains 0.01 per day: 3 becomes 3.01.
        Assert.Equal(3.01, state.BloodInBody, 9);

        state.BloodInBody = 4.995;
        state.StepADay();
        // From 4.995 the refill stops at the maximum of 5 rather than reaching 5.005.
        Assert.Equal(5, state.BloodInBody);
    }
}
