/// <summary>
/// Entry point that creates the game, runs it, then disposes it.
/// </summary>
internal class Program
{
    private static void Main(string[] args)
    {
        using var game = new Maskito.Game1();
        game.Run();
    }
}
