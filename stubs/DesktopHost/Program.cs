internal static class Program
{
    private static int Main() { System.Console.Error.WriteLine("not written yet"); return 1; }
}
