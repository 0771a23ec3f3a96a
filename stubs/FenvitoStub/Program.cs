// Stand-in for FENVITO_Main.exe, FENVITO-Avenue.exe and the updater (Updater/FENVITO_Aktualisierung.exe),
// which are other programs: copied under each of those names, it appends a line with its file name and its
// arguments, separated by tabs, to started.txt in its current directory, and exits.
using System;
using System.IO;

static class Program
{
    static void Main(string[] args)
    {
        string[] path = Environment.GetCommandLineArgs()[0].Split('/', '\\');
        File.AppendAllText("started.txt", path[path.Length - 1] + "\t" + string.Join("\t", args) + "\n");
    }
}
