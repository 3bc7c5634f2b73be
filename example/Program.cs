using System;
using System.Drawing;
using raltador;

// Prints each picture's path and the 47 values that klib extracts from it.
class Program
{
    static void Main(string[] args)
    {
        klib features = new klib();
        foreach (string path in args)
        {
            using (Image image = Image.FromFile(path))
                Console.WriteLine(path + " " + string.Join(" ", features.ExtractFeatures(image)));
        }
    }
}
