/*
 * Life stages, plus the mutable cohort counter and its key of stage and remaining days.
 */
namespace Maskito.Model;

public enum MosquitoStage
{
    Egg,
    Larva,
    Pupa,
    Male,
    Female,
}

public class StageCounter
{
    public double Counter { get; set; }
}

public struct StageCounterKey
{
    public MosquitoStage Stage { get; set; }
    public int TimeToLive { get; set; }
}
