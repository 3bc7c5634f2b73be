using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using raltador;
using Xunit;

public class KlibTests
{
    // One klib for all tests: its constructor and each ExtractFeatures call take seconds.
    static readonly klib Features = new klib();

    static readonly Lazy<double[]> Stripes = new Lazy<double[]>(() => Extract(Picture(g =>
    {
        for (int x = 0; x < 500; x += 50)
            g.FillRectangle(Brushes.Black, x, 0, 25, 500);
    })));

    // (200, 80, 40) is L 49.7, a 45.8, b 46.3 in CIELAB (D65).
    static readonly Lazy<double[]> OneColour = new Lazy<double[]>(() => Extract(Picture(g => g.Clear(Color.FromArgb(200, 80, 40)))));

    static Bitmap Picture(Action<Graphics> draw)
    {
        Bitmap bitmap = new Bitmap(500, 500);
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            g.Clear(Color.White);
            draw(g);
        }
        return bitmap;
    }

    // A 50 px square wave under 100 px blocks of 5 px bands, each block 60% like the one before,
    // with 30 px plain margins and grain. Only the 100 px shift is in the first peak group, so
    // the width has to come from the second group.
    static Bitmap DriftingStripes()
    {
        Random random = new Random(3);
        double[] bands = new double[20];
        Bitmap bitmap = new Bitmap(500, 500);
        for (int x = 0; x < 500; x++)
        {
            int band = x % 100 / 5;
            if (x % 5 == 0)
                bands[band] = x < 100 ? 2 * random.NextDouble() - 1 : 0.6 * bands[band] + 0.8 * (2 * random.NextDouble() - 1);
            int column = x < 30 || x >= 470 ? 128 : (int)(128 + (x % 50 < 25 ? 15 : -15) + 60 * bands[band]);
            for (int y = 0; y < 500; y++)
            {
                int grey = Math.Max(0, Math.Min(255, column + random.Next(-10, 11)));
                bitmap.SetPixel(x, y, Color.FromArgb(grey, grey, grey));
            }
        }
        return bitmap;
    }

    static double[] Extract(Bitmap bitmap)
    {
        using (bitmap)
            return Features.ExtractFeatures(bitmap);
    }

    static T Call<T>(string name, params object[] args)
    {
        return (T)typeof(klib).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Features, args);
    }

    // The jobs, through ExtractFeatures as a caller uses it.

    [Fact]
    public void PatternCodeOfVerticalStripesIsFour()
    {
        Assert.Equal(4, Stripes.Value[0]);
    }

    [Fact]
    public void FuzzyHistogramsOfOneColourPeakAtItsClusters()
    {
        double[] colour = { 49.7, 45.8 + 86.2, 46.3 + 107.86 };
        string[] centres = { "v1", "v2", "v3" };
        for (int group = 0; group < 3; group++)
        {
            double[] bins = OneColour.Value.Skip(1 + 10 * group).Take(10).ToArray();
            double[] v = (double[])typeof(klib).GetField(centres[group], BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Features);
            double nearest = v.OrderBy(c => Math.Abs(c - colour[group])).First();
            Assert.Equal(1, bins.Sum(), 2);
            Assert.Equal(Array.IndexOf(v, nearest), Array.IndexOf(bins, bins.Max()));
        }
    }

    [Fact]
    public void ColourNameSharesOfWhiteAllGoToWhite()
    {
        double[] features = Extract(Picture(g => { }));
        Assert.Equal(1, features.Skip(31).Take(15).Sum(), 6);
        Assert.Equal(1, features[44], 2);
    }

    [Fact]
    public void RepeatWidthOfStripesIsTheirPeriod()
    {
        Assert.Equal(50, Stripes.Value[46]);
        Assert.Equal(100, Extract(DriftingStripes())[46]);
    }

    [Fact]
    public void PictureNotOf500By500GivesZeros()
    {
        Assert.Equal(new double[47], Extract(new Bitmap(300, 200)));
    }

    // The rules that the jobs rest on.

    [Fact]
    public void PatternCodeFollowsTheShapesFound()
    {
        Random random = new Random(1);
        Bitmap noisy = new Bitmap(500, 500);
        for (int y = 0; y < 500; y++)
            for (int x = 0; x < 500; x++)
                noisy.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
        Bitmap squares = Picture(g =>
        {
            for (int y = 0; y < 500; y += 20)
                for (int x = 0; x < 500; x += 20)
                    g.FillRectangle(Brushes.Black, x, y, 10, 10);
        });
        Assert.Equal(1, OneColour.Value[0]);
        Assert.Equal(6, Extract(noisy)[0]);
        Assert.Equal(2, Extract(squares)[0]);
    }

    [Fact]
    public void ProofReconcilesPeakWidthWithTheSpectrum()
    {
        Func<double, int, int> proof = (a, z) => Call<int>("proof", a, z);
        Assert.Equal(50, proof(10, 270));
        Assert.Equal(270, proof(3, 270));
        Assert.Equal(100, proof(5.5, 100));
        Assert.Equal(100, proof(5, 50));
        Assert.Equal(50, proof(10, 100));
        Assert.Equal(100, proof(1, 100));
        Assert.Equal(271, proof(1, 150));
        Assert.Equal(200, proof(2, 200));
        Assert.Equal(270, proof(2, 100));
    }

    [Fact]
    public void Boy30TakesTheCommonSpacingOrASentinel()
    {
        Func<int[], int> boy30 = tep => Call<int>("boy30", tep);
        Assert.Equal(50, boy30(new[] { 0, 50, 100, 150, 200 }));
        Assert.Equal(1500, boy30(new[] { 0, 10, 20, 30, 40 }));
        Assert.Equal(100, boy30(new[] { 0, 100, 200 }));
        Assert.Equal(150, boy30(new[] { 0, 20, 150 }));
        Assert.Equal(100, boy30(new[] { 0, 100, 150 }));
        Assert.Equal(1500, boy30(new[] { 0, 40, 80 }));
        Assert.Equal(500, boy30(new[] { 0, 250, 500 }));
        Assert.Equal(200, boy30(new[] { 100, 300 }));
        Assert.Equal(500, boy30(new[] { 100, 200 }));
        Assert.Equal(200, boy30(new[] { 300 }));
        Assert.Equal(1500, boy30(new[] { 450 }));
        Assert.Equal(1500, boy30(new int[0]));
    }

    [Fact]
    public void Boy40TakesTheCommonSpacingOrASentinel()
    {
        Func<int[], int> boy40 = tep => Call<int>("boy40", tep);
        Assert.Equal(50, boy40(new[] { 0, 50, 100, 150, 200 }));
        Assert.Equal(1500, boy40(new[] { 0, 10, 20, 30, 40 }));
        Assert.Equal(50, boy40(new[] { 0, 100, 150 }));
        Assert.Equal(1500, boy40(new[] { 100, 300 }));
    }

    [Fact]
    public void ChooseFollowsItsOrderAndFallsBack()
    {
        Func<string, int[], int> choose = (name, boys) => Call<int>(name, boys);
        int[] none = { 1500, 1500, 1500, 1500, 1500, 1500 };
        Assert.Equal(44, choose("choose30", new[] { 1500, 11, 1500, 33, 44, 55 }));
        Assert.Equal(1500, choose("choose30", none));
        Assert.Equal(20, choose("choose40", new[] { 30, 1500, 5, 1500, 20, 1500 }));
        Assert.Equal(1500, choose("choose40", none));
        Assert.Equal(11, choose("choose50", new[] { 1500, 11, 1500, 33, 1500, 55 }));
        Assert.Equal(15, choose("choose50", none));
        Assert.Equal(20, choose("choose60", new[] { 1500, 1500, 30, 1500, 20, 1500 }));
        Assert.Equal(1500, choose("choose60", new[] { 50, 50, 30, 1500, 12, 1500 }));
    }

    [Fact]
    public void FindPeaksfftTakesTheFirstStrongPeak()
    {
        List<double> values = Enumerable.Repeat(0.01, 20).ToList();
        Assert.Equal(1, Call<int>("FindPeaksfft", values, 4));
        values[7] = 0.1;
        values[12] = 0.2;
        Assert.Equal(7, Call<int>("FindPeaksfft", values, 4));
    }

    [Fact]
    public void ColourWithNoRuleFiringCountsAsWhiteAndZerosStayZeros()
    {
        double[] shares = Call<double[]>("norm", Call<double[]>("cons", Call<double[]>("rules", 100.0, 100.0, -100.0)));
        Assert.Equal(1, shares[13]);
        Assert.Equal(1, shares.Sum());
        Assert.Equal(new double[15], Call<double[]>("norm", new double[15]));
    }

    [Fact]
    public void ElemSeedsTheSecondGroupByTheHeightsOfTheRemainingPeaks()
    {
        // The first group is 100 and 300 (height 3). Of 200 (height 1) and 400 (height 2), the
        // higher one, 400, seeds the second group; 200 is too low to join it.
        IList<IList<int>> groups = Call<IList<IList<int>>>("Elem", new List<int> { 100, 200, 300, 400 }, new List<double> { 3, 1, 3, 2 });
        Assert.Equal(new[] { 100, 300 }, groups[0]);
        Assert.Equal(new[] { 400 }, groups[1]);
    }
}
