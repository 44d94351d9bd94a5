using System;
using Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin;

/// <summary>
/// Does the host's part on Windows: creates the plug-in, waits for Enter and disposes it.
/// </summary>
public static class Program
{
    public static void Main()
    {
        using (new ServiceWindowPlugin())
        {
            Console.WriteLine("The card is shown. Press Enter to close it.");
            Console.ReadLine();
        }
    }
}
