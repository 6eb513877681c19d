using System;

/// <summary>
/// Reads one command a line on standard input and prints what a user would see (see README).
/// </summary>
public static class Program
{
    public static void Main()
    {
        // As in the engine, what the scripts write to the console goes to the log, here standard error.
        var output = Console.Out;
        Console.SetOut(Console.Error);
        var host = new Host();
        string line;
        while (!host.Stopped && (line = Console.ReadLine()) != null)
        {
            var text = host.Run(line);
            if (text.Length > 0)
            {
                output.WriteLine(text);
            }
        }
    }
}
