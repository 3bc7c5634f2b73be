/*
 * Turns a 500 × 500 picture into 47 numbers: a shape category in slot 0, thirty fuzzy-clustered
 * CIE Lab histogram shares, fifteen averaged fuzzy colour-class shares and an estimated horizontal
 * repeat length in slot 46. ExtractFeatures stores the picture in simg, and every helper reads
 * that field, so the helpers work only while it is set. Before that, the constructor builds by
 * fuzzy c-means the membership matrices that Histolab projects onto. The category from Shape
 * decides whether and how rapboy estimates the repeat length, which combines row self-correlation
 * peaks with a DFT of the column darkness profile.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Emgu.CV;
using Emgu.CV.Structure;
using System.Drawing;//Для Image
using Emgu.CV.Util;// для векторов
using System.Drawing.Drawing2D;
using System.Threading.Tasks;//параллельный код
using Emgu.CV.CvEnum;
namespace raltador
{
    /// <summary>
    /// Keeps the current picture and scratch images in instance fields, so calls on one instance
    /// must not overlap.
    /// </summary>
    public class klib
    {
        //двухмерные массивы с коэффициентами прямоугольной матрицы
        double[,] u1;
        /// <summary>
        /// u2 and u3, like u1, are 10 × n membership matrices returned by Matr in the constructor:
        /// row j says how strongly each bin of the a (u2) or b (u3) histogram belongs to cluster j,
        /// and each column sums to one.
        /// </summary>
        double[,] u2;
        double[,] u3;
        double[,] ug;
        
        //исходное изображение
        private Image<Bgr, byte> simg;
        //вектор наиболее подходящий весу рапорта
        double[] v1 = new double[10];
        //вектор равнораспределенный на диапазоне яркости
        double[] X1 = new double[101];
        //вектор наиболее подходящий весу рапорта
        double[] v2 = new double[10];
        //вектор равнораспределенный на диапазоне А
        double[] X2 = new double[185];
        //вектор наиболее подходящий весу рапорта
        double[] v3 = new double[10];
        //вектор равнораспределенный на диапазоне b
        double[] X3 = new double[203];
        //вектор наиболее подходящий весу рапорта
        double[] vg = new double[10];
        double[] Xg = new double[256];

        /// <summary>
        /// Scratch images for Shape: three blurred channels, the merged edge image and its gray
        /// form; Shape disposes them before it returns.
        /// </summary>
        Image<Gray, byte> gray0;
        Image<Gray, byte> gray1;
        Image<Gray, byte> gray2;
        Image<Bgr, byte> img3;
        Image<Gray, byte> gray3;
        Image<Gray, byte> gimg;
        Image<Gray, byte> gimg2;
        Image<Gray, byte> gimg3;
        /// <summary>
        /// Flattens a contour tree depth-first into term: each node is appended, then its nested
        /// contours reached through VNext, then the following contours at its level reached through
        /// HNext. The same list is passed down and returned, so the caller's list grows in place.
        /// </summary>
        List<Emgu.CV.Contour<System.Drawing.Point>> CalcContour(Emgu.CV.Contour<System.Drawing.Point> contour, List<Emgu.CV.Contour<System.Drawing.Point>> term)
        {
            term.Add(contour);
            if (contour.VNext != null)
            {
                term = CalcContour(contour.VNext, term);
            }
            if (contour.HNext != null)
            {
                term = CalcContour(contour.HNext, term);
            }
            return term;
        }

        /// <summary>
        /// Sorts every contour into counters and maps them to a category string. Contours that
        /// simplify to four near-right-angle corners are counted by area as smallsquad (10–50 px²),
        /// mark (50–500) or, above 500, rec versus smile; elongated non-quadrilateral contours add
        /// weighted points to circle. A row-darkness test then picks one of two rule sets: the
        /// first returns "3", "2" or "1" from marks and smiles, the second "4", "5" or "1" from rec
        /// and circle.
        /// </summary>
        string DrawContourdata(Contour<System.Drawing.Point>[] contours)
        {
            int rec = 0;
            int smile = 0;
            int mark = 0;
            int circle = 0;
            int smallsquad = 0;
            for(int i=0;i<contours.Length;i++)
            {
                // A fresh MemStorage per contour holds both approximations and is disposed at the
                // end of the iteration, so storage does not pile up across contours.
                MemStorage stor1 = new MemStorage();
                Contour<System.Drawing.Point> points = contours[i];
                if (points != null) //если нет контуров выдает ошибку
                {
                    bool sqadr = true;
                    // Two polygon approximations: a coarse one with a tolerance of 5% of the
                    // perimeter, which reduces a slightly rough rectangle to four corners, and a
                    // fine one at 1%, whose bounding box supplies the long side in the size tests
                    // and which serves as the fallback quadrilateral test.
                    Contour<System.Drawing.Point> cont1 = points.ApproxPoly(points.Perimeter * 0.05, stor1); //Создаем контуры 
                    Contour<System.Drawing.Point> cont2 = points.ApproxPoly(points.Perimeter * 0.01, stor1); //Создаем контуры 
                    if (cont1.Total == 4)
                    {
                        sqadr = true;
                        System.Drawing.Point[] pts = cont1.ToArray();
                        LineSegment2D[] edges = PointCollection.PolyLine(pts, true);
                        for (int j = 0; j < edges.Length; j++)
                        {
                            // The absolute exterior angle between consecutive edges is the turn at
                            // a corner. A rectangle turns about 90° at each corner, so any corner
                            // outside 80–100° marks the shape as not square-cornered. The modulo
                            // closes the loop from the last edge back to the first.
                            double angle = Math.Abs(edges[(j + 1) % edges.Length].GetExteriorAngleDegree(edges[j]));
                            if (angle < 80 || angle >100)
                            {
                                sqadr = false;
                                break;
                            }
                        }
                        if (sqadr)
                        {
                            // Area bands: (10, 50] counts as smallsquad, (50, 500] as mark, and
                            // above 500 as rec or smile. Shapes of 10 px² or less are not counted
                            // at all.
                            if(cont1.Area> 10&&cont1.Area<=50)
                            {
                                smallsquad++;
                            }
                            if (cont1.Area > 50 && cont1.Area <= 500)
                            {
                                mark++; 
                            }
                            else if (cont1.Area > 500)
                            {
                                // Width and Height are ints, so the ratio uses integer division: a
                                // 250 × 90 box gives 2 and fails the ≥ 3 test, while 270 × 90
                                // gives 3 and passes. The long side comes from the fine
                                // approximation and the short side from the raw contour's box.
                                // Only a block this thin that is also at least 200 px long counts
                                // as rec; any other large square-cornered block counts as smile.
                                if (Math.Max(cont2.BoundingRectangle.Width, cont2.BoundingRectangle.Height) / Math.Min(points.BoundingRectangle.Width, points.BoundingRectangle.Height) >= 3 && Math.Max(cont2.BoundingRectangle.Width, cont2.BoundingRectangle.Height) >= 200)
                                    rec++;
                                else smile++; 
                            }
                        }
                    }
                    else if (cont2.Total == 4)
                    {
                        sqadr = true;
                        // The fine approximation gets a looser corner band of 70–110°, and it adds
                        // to rec only, only when larger than 500 px².
                        System.Drawing.Point[] pts = cont2.ToArray();
                        LineSegment2D[] edges = PointCollection.PolyLine(pts, true);
                        for (int j = 0; j < edges.Length; j++)
                        {
                            double angle = Math.Abs(edges[(j + 1) % edges.Length].GetExteriorAngleDegree(edges[j]));
                            if (angle < 70 || angle >110)
                            {
                                sqadr = false;
                                break;
                            }
                        }
                        if (sqadr)
                        {
                            if (cont2.Area > 500)
                            {
                                rec++;
                            }
                        }
                    }
                    else
                    {
                        // Uses the same integer ratio with an aspect of at least 5, and longer
                        // strokes weigh more: a long side of ≥150 px adds 30, ≥100 adds 10, ≥30
                        // adds 1, and shorter ones add nothing.
                        if (Math.Max(cont2.BoundingRectangle.Width, cont2.BoundingRectangle.Height) / Math.Min(points.BoundingRectangle.Width, points.BoundingRectangle.Height) >= 5 && Math.Max(cont2.BoundingRectangle.Width, cont2.BoundingRectangle.Height) >= 150)
                            circle += 30; //Если контур не прямоугольник, то увеличиваем переменную "circle" на 30,значит что на картинке присутствует окружность
                        else if (Math.Max(cont2.BoundingRectangle.Width, cont2.BoundingRectangle.Height) / Math.Min(points.BoundingRectangle.Width, points.BoundingRectangle.Height) >= 5 && Math.Max(cont2.BoundingRectangle.Width, cont2.BoundingRectangle.Height) >= 100)
                            circle += 10; //Если контур не прямоугольник, то увеличиваем переменную "circle" на 10,значит что на картинке присутствует окружность
                        else if (Math.Max(cont2.BoundingRectangle.Width, cont2.BoundingRectangle.Height) / Math.Min(points.BoundingRectangle.Width, points.BoundingRectangle.Height) >= 5 && Math.Max(cont2.BoundingRectangle.Width, cont2.BoundingRectangle.Height) >= 30)
                            circle += 1; //Если контур не прямоугольник, то увеличиваем переменную "circle" на 1
                    }
                }
                stor1.Dispose();
            }
            // Integer division turns points into units of 30: one 150-px stroke, three 100-px
            // strokes or thirty 30-px strokes each make 1, while 29 points make 0.
            circle = circle / 30;
            // varuz3 sums the large deviations of the row-darkness profile, and v2 is that
            // profile's variance from row 50 on. A profile with little large deviation (≤ 750) or
            // low variance (≤ 19) goes to the second rule set (look 2); otherwise the mark-based
            // first set is used.
            double[] var10 = projectv10();
            double v2 = projectv2(var10);
            double varuz3 = projectvaruz3(var10);
            int look=1;
            if (varuz3 <= 750)
               look = 2;
            else
            {
                if (v2 <= 19)
                    look = 2;
                else look = 1;
            }
           
                if (look == 1)
                {
                    // Smiles win only when there are more than 8 of them and marks do not
                    // outnumber them more than 15 to 1, so 10 smiles beat up to 149 marks.
                    // Otherwise many marks (over 120), or marks and small squares reaching 600
                    // together, give "2".
                    if (smile > 8 && smile * 15 > mark)
                    {
                        return "3";
                    }
                    else if (mark > 120)
                    {
                        return "2";
                    }
                    else if (smallsquad + mark >= 600)
                    {
                        smallsquad += mark;
                        return "2";
                    }
                    else return "1";
                }
                else {
                    // "4" needs rec plus circle units of at least four with rec not swamped (8 ×
                    // rec > circle), or circle between 4 and 9. Ten or more circle units give "5".
                    // Because the first test runs first, rec = 2 with circle = 12 gives "4" (16 >
                    // 12), not "5".
                    if (rec + circle >= 4 && rec * 8 > circle)
                    {
                        return "4";
                    }
                    else if (circle < 10 && circle >= 4)
                    {
                        return "4";
                    }
                    else if (circle >= 10)
                    {
                        return "5";
                    }

                    else return "1";
                }
            
         }
         string Vertical(Image<Bgr, byte> simg, int hor)
         {
             int renvar;
             double R = 0;
             gimg = simg[0].Convert<Gray, byte>().PyrDown().PyrUp();
            gimg2 = gimg.GetSubRect(new Rectangle(0, gimg.Size.Height / 2, gimg.Size.Width, hor));
            for (int i = 8; i < simg.Size.Height-8; i += hor)
            {
                gimg3 = gimg.GetSubRect(new Rectangle(0, i, gimg.Size.Width, hor));
                R += Math.Abs(gimg2.MatchTemplate(gimg3, Emgu.CV.CvEnum.TM_TYPE.CV_TM_CCOEFF_NORMED).Data[0, 0, 0]);
            }
            gimg = simg[1].Convert<Gray, byte>().PyrDown().PyrUp();
            gimg2 = gimg.GetSubRect(new Rectangle(0, gimg.Size.Height / 2, gimg.Size.Width, hor));
            for (int i = 8; i < simg.Size.Height - 8; i += hor)
            {
                gimg3 = gimg.GetSubRect(new Rectangle(0, i, gimg.Size.Width, hor));
                R += Math.Abs(gimg2.MatchTemplate(gimg3, Emgu.CV.CvEnum.TM_TYPE.CV_TM_CCOEFF_NORMED).Data[0, 0, 0]);
            }
            gimg = simg[2].Convert<Gray, byte>().PyrDown().PyrUp();
            gimg2 = gimg.GetSubRect(new Rectangle(0, gimg.Size.Height / 2, gimg.Size.Width, hor));
            for (int i = 8; i < simg.Size.Height - 8; i += hor)
            {
                gimg3 = gimg.GetSubRect(new Rectangle(0, i, gimg.Size.Width, hor));
                R += Math.Abs(gimg2.MatchTemplate(gimg3, Emgu.CV.CvEnum.TM_TYPE.CV_TM_CCOEFF_NORMED).Data[0, 0, 0]);
            }
            renvar = (int)R;
            GC.Collect();
            string Ri=renvar.ToString();
            return Ri;
        }
         /// <summary>
         /// Computes the population variance of the 5 × 5 median-smoothed gray picture in two
         /// passes: the mean, then the mean squared deviation. Shape uses it to tell an almost flat
         /// picture (≤ 110) from a textured one. The local gray2 hides the field of the same name,
         /// so Shape's scratch image is untouched.
         /// </summary>
         double Variance()
         {
             Image<Gray, byte> gray2 = simg.Convert<Gray, byte>();
             gray2 = gray2.SmoothMedian(5);
             double val = 0;
             double var = 0;
             for (int i = 0; i < gray2.Width; i++)
             {
                 for (int j = 0; j < gray2.Height; j++)
                 {
                     val += gray2[j, i].Intensity;
                 }
             }
             val /= gray2.Width * gray2.Height;
             for (int i = 0; i < gray2.Width; i++)
             {
                 for (int j = 0; j < gray2.Height; j++)
                 {
                     var += (val - gray2[j, i].Intensity) * (val - gray2[j, i].Intensity);
                 }
             }
             var /= gray2.Width * gray2.Height;
             return var;
         }
         /// <summary>
         /// Computes the variance of val over indices 50 to the end, leaving the first 50 entries
         /// out. val must be longer than 50, or the division by val.Length - 50 gives no usable
         /// number. For the 500-entry projections it covers 450 entries.
         /// </summary>
         double projectv2(double[] val)
         {
             double sr = 0;
             double dis = 0;
             for (int i = 50; i < val.Length; i++)
             {
                 sr += val[i];
             }
             sr /= val.Length-50;
             for (int i = 50; i < val.Length; i++)
             {
                 dis += (sr - val[i]) * (sr - val[i]);
             }
             dis /= val.Length-50;
             return dis;
         }
         /// <summary>
         /// Takes the mean and standard deviation from index 50 on, as projectv2 does, but then
         /// sums over every index: each entry further than one standard deviation from the mean
         /// adds its distance. With mean 100 and deviation 5, an entry of 110 adds 10 and one of
         /// 104 adds nothing. A smooth profile therefore scores low, and one with a few strong
         /// bands scores high.
         /// </summary>
         double projectvaruz3(double[] val)
         {
             double sr = 0;
             double dis = 0;
             double uz = 0;
             for (int i = 50; i < val.Length; i++)
             {
                 sr += val[i];
             }
             sr /= val.Length - 50;
             for (int i = 50; i < val.Length; i++)
             {
                 dis += (sr - val[i]) * (sr - val[i]);
             }
             dis /= val.Length - 50;
             dis =Math.Sqrt(dis);
             for (int i = 0; i < val.Length; i++)
             {
                 if( Math.Abs(val[i] - sr)>dis)
                 uz += Math.Abs(val[i] - sr);
             }
             return uz;
         }
         /// <summary>
         /// Builds a column profile of darkness: median-smoothed gray values are averaged down each
         /// column and stored as 255 minus the mean, so a dark column scores high. A column of
         /// constant intensity 200 gives 55. The result has one entry per column and feeds freq and
         /// the flat-picture test in Shape.
         /// </summary>
         double[] projecth10()
         {
             Image<Gray, byte> gray1 = simg.Convert<Gray, byte>();
             gray1 = gray1.SmoothMedian(5);
             double[] proj = new double[gray1.Width];

             for (int i = 0; i < proj.Length; i++)
             {
                 proj[i] = 0;
             }


             for (int i = 0; i < gray1.Height; i++)
             {
                 for (int j = 0; j < gray1.Width; j++)
                 {
                     // Each term is divided by Width rather than Height; on the 500 × 500 pictures
                     // that ExtractFeatures accepts, the two are equal, so this is the column
                     // mean.
                     proj[j] += (gray1[i, j].Intensity / gray1.Width);
                 }
             }

             for (int i = 0; i < proj.Length; i++)
             {
                 proj[i] = 255 - proj[i];
             }
             return proj;

         }
         /// <summary>
         /// Builds the row counterpart of projecth10: one entry per row, holding 255 minus that
         /// row's mean median-smoothed intensity. DrawContourdata feeds it to projectv2 and
         /// projectvaruz3.
         /// </summary>
         double[] projectv10()
         {
             Image<Gray, byte> gray1 = simg.Convert<Gray, byte>();
             gray1 = gray1.SmoothMedian(5);
             double[] proj = new double[gray1.Height];

             for (int i = 0; i < proj.Length; i++)
             {
                 proj[i] = 0;
             }
             for (int i = 0; i < gray1.Height; i++)
             {
                 for (int j = 0; j < gray1.Width; j++)
                 {
                     proj[i] += (gray1[i, j].Intensity / gray1.Height);

                 }
             }
             for (int i = 0; i < proj.Length; i++)
             {
                 proj[i] = 255 - proj[i];
             }

             return proj;
         }


         /// <summary>
         /// Produces the category string. Each colour channel is blurred by a pyramid down-and-up
         /// and run through Canny, and the edges of all three are merged. A white frame is painted
         /// round the border, a dilate–erode closes small gaps, and every contour of the hierarchy
         /// is classified by DrawContourdata. A "1" is then rechecked: only a picture with low
         /// variance (≤ 110) and a nearly flat column profile (variance &lt; 10) stays "1"; any
         /// other becomes "6".
         /// </summary>
         string Shape()
         {
             Contour<System.Drawing.Point> Contours = null;
             string trueor = null;

             Emgu.CV.Structure.Bgr color = new Bgr();
             MemStorage stor = new MemStorage();
             Gray thr = new Gray(100);
             Gray thr2 = new Gray(50);
             List<Contour<System.Drawing.Point>> term = new List<Contour<System.Drawing.Point>>();
             
             // PyrDown followed by PyrUp halves and restores the size, which smooths pixel noise
             // so that Canny keeps fewer spurious edges.
             gray0 = simg[0].Convert<Gray, byte>().PyrDown().PyrUp();
             gray1 = simg[1].Convert<Gray, byte>().PyrDown().PyrUp();
             gray2 = simg[2].Convert<Gray, byte>().PyrDown().PyrUp();
             img3 = new Image<Bgr, byte>(simg.Size);
             img3[0] = gray0.Canny(thr, thr2);
             img3[1] = gray1.Canny(thr, thr2);
             img3[2] = gray2.Canny(thr, thr2);
             // heig lists the row indices 0..Height-1 so that rows can be processed in parallel;
             // each task writes only the pixels of its own row.
             int[] heig = new int[img3.Height];
             for (int i = 0; i < heig.Length; i++)
                 heig[i] = i;

             System.Threading.Tasks.Parallel.ForEach(heig, x =>
             {
                 for (int j = 0; j < img3.Width; j++)
                 {
                     // A pixel stays black only if no channel has an edge there and it lies at
                     // least two pixels inside the border; every other pixel becomes white. An
                     // edge in any single channel thus becomes a full-white pixel before the gray
                     // conversion, and edges reaching the picture edge join the two-pixel white
                     // frame.
                     if ((img3[x, j].Blue == 0 && img3[x, j].Green == 0 && img3[x, j].Red == 0 && x > 1 && j > 1 && x < img3.Height - 2 && j < img3.Width - 2) == false)
                     {
                         color.Blue = 255;
                         color.Green = 255;
                         color.Red = 255;

                         img3[x, j] = color;
                     }

                 }
             });
             gray3 = img3.Convert<Gray, byte>();
             // Dilate followed by Erode, one iteration each, is a closing: one-pixel gaps in edge
             // lines are bridged before tracing, so a rectangle broken by a missing pixel still
             // yields one contour.
             gray3 = gray3.Dilate(1);
             gray3 = gray3.Erode(1);
             // RETR_TREE keeps nested contours in the hierarchy, and CalcContour walks it so that
             // inner shapes are classified too. When FindContours returns null, term stays empty
             // and every counter in DrawContourdata stays 0.
             Contours = gray3.FindContours(Emgu.CV.CvEnum.CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE, Emgu.CV.CvEnum.RETR_TYPE.CV_RETR_TREE, stor);
             if (Contours != null) 
                 term = CalcContour(Contours, term);
             Emgu.CV.Contour<System.Drawing.Point>[] contours = term.ToArray();
             trueor = DrawContourdata(contours);
             if (trueor == "1")
             {
                 double var = Variance();
                 double[] proj = projecth10();
                 double v2 = projectv2(proj);
                 // For example, a picture variance of 80 with a column-profile variance of 4 keeps
                 // "1", while a picture variance of 200 turns it into "6".
                 if (var <= 110&& v2<10)
                     trueor = "1";
                 else trueor = "6";
             }
             // The scratch images, and the storage that owns the contours, are released only after
             // DrawContourdata has finished with the contours.
             gray0.Dispose();
             gray1.Dispose(); 
             gray2.Dispose(); 
             gray3.Dispose();
             img3.Dispose();
             stor.Dispose();
             GC.Collect();

             return trueor;
         }



         /// <summary>
         /// Runs one-dimensional fuzzy c-means. X holds n sample values, v the c starting centres
         /// (updated in place, so the caller sees the final centres), m the fuzzifier and er the
         /// stop tolerance. Memberships are u[i, j] = (1/d²)^(1/(m−1)) divided by the same quantity
         /// summed over all centres, and centres are the u^m-weighted means of X. Iteration stops
         /// when the vector of mean memberships per cluster moves by no more than er. Returns the c
         /// × n membership matrix.
         /// </summary>
         double[,] Matr(double m, double er, double[] X, ref double[] v)
         {
             int n = X.Length;// Длина вектора выборки
             int c = v.Length;//Количесвето кластеров

             double[] P = new double[c];
             double[] PN = new double[c];
             double[,] u = new double[c, n];
             for (int i = 0; i < c; i++)
             {
                 for (int j = 0; j < n; j++)
                 {
                     double O = 0;
                     double P2 = 0;
                     double stor = 0;
                     // A sample lying exactly on a centre gets membership 1 there. For every other
                     // centre the sum O then contains 1/0 = infinity, so their memberships become
                     // 0 and the column still sums to one.
                     if (X[j] - v[i] == 0)
                     {
                         u[i, j] = 1;
                     }
                     else
                     {
                         stor = Math.Pow(X[j] - v[i], 2);
                         // With m = 2 the exponent is 1, so membership is the plain inverse
                         // squared distance, normalised. With centres at 5 and 15 only, the value
                         // 7 has weights 1/4 and 1/64, giving memberships of about 0.941 and
                         // 0.059.
                         stor = Math.Pow(1 / stor, 1 / (m - 1));
                         for (int l = 0; l < c; l++)
                         {
                             double pow = Math.Pow(X[j] - v[l], 2);
                             pow = 1 / pow;
                             O += Math.Pow(pow, 1 / (m - 1));
                         }
                         u[i, j] = stor / O;
                     }
                 }

             }
             // P[i] is cluster i's mean membership over all samples; the convergence test watches
             // these c numbers rather than the whole matrix.
             for (int i = 0; i < c; i++)
             {
                 P[i] = 0;
                 for (int j = 0; j < n; j++)
                 {
                     P[i] = P[i] + u[i, j];
                 }
                 P[i] = P[i] / n;
             }
             // Starting ll at 100 forces at least one centre update before any convergence test.
             double ll = 100;
             while (ll > er)
             {
                 for (int i = 0; i < c; i++)
                 {
                     PN[i] = P[i];
                 }

                 for (int i = 0; i < c; i++)
                 {
                     double up = 0;
                     double down = 0;
                     for (int j = 0; j < n; j++)
                     {
                         // The new centre is the mean of X weighted by u^m, which pulls each
                         // centre toward the samples it most strongly owns.
                         up = up + Math.Pow(u[i, j], m) * X[j];
                         down = down + Math.Pow(u[i, j], m);
                     }
                     v[i] = up / down;
                 }
                 for (int i = 0; i < c; i++)
                 {
                     for (int j = 0; j < n; j++)
                     {
                         double O = 0;
                         double P2 = 0;
                         double stor = 0;
                         if (X[j] - v[i] == 0)
                         {
                             u[i, j] = 1;
                         }
                         else
                         {
                             stor = Math.Pow(X[j] - v[i], 2);
                             stor = Math.Pow(1 / stor, 1 / (m - 1));
                             for (int l = 0; l < c; l++)
                             {
                                 double pow = Math.Pow(X[j] - v[l], 2);
                                 pow = 1 / pow;
                                 O += Math.Pow(pow, 1 / (m - 1));
                             }
                             u[i, j] = stor / O;
                         }
                     }

                 }
                 for (int i = 0; i < c; i++)
                 {
                     P[i] = 0;
                     for (int j = 0; j < n; j++)
                     {
                         P[i] = P[i] + u[i, j];
                     }
                     P[i] = P[i] / n;
                 }
                 double ll1 = 0;
                 for (int i = 0; i < c; i++)
                 {
                     ll1 = ll1 + Math.Pow((P[i] - PN[i]), 2);
                 }
                 // The stop value is the Euclidean distance between the old and new
                 // mean-membership vectors; with er = 1e-10 from the constructor, the loop runs
                 // until these barely change.
                 ll = Math.Sqrt(ll1);
             }
             return u;

         }

         /// <summary>
         /// Builds 30 colour features: normalised histograms of L, a and b over the whole picture
         /// are each projected onto ten fuzzy clusters through u1, u2 and u3. Output slots 0–9 hold
         /// L, 10–19 a and 20–29 b. Because each bin's memberships sum to one, each group of ten
         /// adds up to the histogram's total, which is 1.
         /// </summary>
         double[] Histolab()
         {
             double[] Histo = new double[30];
             double[] Histol = new double[101];
             double[] Histot = new double[10];
             double[] HistoA = new double[185];
             double[] HistotA = new double[10];
             double[] Histob = new double[203];
             double[] Histotb = new double[10];
             for (int i = 0; i < Histol.Length; i++)
             {
                 Histol[i] = 0;
             }
             for (int i = 0; i < HistoA.Length; i++)
             {
                 HistoA[i] = 0;
             }
             for (int i = 0; i < Histob.Length; i++)
             {
                 Histob[i] = 0;
             }
             for (int i = 0; i < Histot.Length; i++)
             {
                 Histot[i] = 0;
                 HistotA[i] = 0;
                 Histotb[i] = 0;
             }
             for (int i = 0; i < simg.Height; i++)
             {
                 for (int j = 0; j < simg.Width; j++)
                 {
                     // Convert.ToInt32 rounds to the nearest integer, so L from 0 to 100 lands in
                     // the 101 L bins. The offsets 86.2 and 107.86 shift the negative a and b
                     // values onto non-negative indices within the 185 and 203 bins.
                     double[] LAB = XYZtoLAB(RGBtoXYZ(simg[i, j].Blue, simg[i, j].Green, simg[i, j].Red));
                     Histol[Convert.ToInt32(LAB[0])]++;
                     HistoA[Convert.ToInt32(LAB[1] + 86.2)]++;
                     Histob[Convert.ToInt32(LAB[2] + 107.86)]++;
                 }
             }

             for (int i = 0; i < Histol.Length; i++)
             {
                 // Dividing by the pixel count turns counts into shares, so each histogram sums to
                 // 1 whatever the picture size.
                 Histol[i] = Histol[i] / (simg.Height * simg.Width);
             }
             for (int i = 0; i < HistoA.Length; i++)
             {
                 HistoA[i] = HistoA[i] / (simg.Height * simg.Width);
             }
             for (int i = 0; i < Histob.Length; i++)
             {
                 Histob[i] = Histob[i] / (simg.Height * simg.Width);
             }

             for (int j = 0; j < Histot.Length; j++)
             {
                 for (int i = 0; i < Histol.Length; i++)
                 {
                     // Histot[j] adds every bin's share weighted by how much that bin value
                     // belongs to cluster j, so a picture whose L values all lie near one
                     // cluster's centre puts almost all its weight in that cluster's slot.
                     Histot[j] = Histot[j] + Histol[i] * u1[j, i];
                 }
             }
             for (int j = 0; j < HistotA.Length; j++)
             {
                 for (int i = 0; i < HistoA.Length; i++)
                 {
                     HistotA[j] = HistotA[j] + HistoA[i] * u2[j, i];
                 }
             }
             for (int j = 0; j < Histotb.Length; j++)
             {
                 for (int i = 0; i < Histob.Length; i++)
                 {
                     Histotb[j] = Histotb[j] + Histob[i] * u3[j, i];
                 }
             }
             for (int i = 0; i < 10; i++)
             {
                 Histo[i] = Histot[i];
                 Histo[i + 10] = HistotA[i];
                 Histo[i + 20] = Histotb[i];
             }


             return Histo;
         }
         /// <summary>
         /// Converts sRGB to CIE XYZ (D65), scaling channel values of 0–255 to 0–100. The arguments
         /// arrive as Blue, Green, Red; var_B takes the R argument and var_R the B argument, so the
         /// first matrix column weights red and the last weights blue, as the standard matrix
         /// requires.
         /// </summary>
         double[] RGBtoXYZ(double B, double G, double R)
         {

             double[] X = new double[3];
             double var_B = R / 255;
             double var_G = G / 255;
             double var_R = B / 255;
             // Applies gamma expansion: values above 0.04045 follow ((v + 0.055)/1.055)^2.4, lower
             // ones the linear segment v/12.92. Mid-gray 128 gives 0.502, which becomes about
             // 0.216.
             if (var_B > 0.04045) var_B = Math.Pow((var_B + 0.055) / 1.055, 2.4);
             else var_B = var_B / 12.92;
             if (var_G > 0.04045) var_G = Math.Pow((var_G + 0.055) / 1.055, 2.4);
             else var_G = var_G / 12.92;
             if (var_R > 0.04045) var_R = Math.Pow((var_R + 0.055) / 1.055, 2.4);
             else var_R = var_R / 12.92;

             var_B = var_B * 100;
             var_G = var_G * 100;
             var_R = var_R * 100;

             X[0] = var_B * 0.4124 + var_G * 0.3576 + var_R * 0.1805;
             X[1] = var_B * 0.2126 + var_G * 0.7152 + var_R * 0.0722;
             X[2] = var_B * 0.0193 + var_G * 0.1192 + var_R * 0.9505;

             return X;
         }
         /// <summary>
         /// Converts XYZ to CIE Lab against the white point 95.05, 100, 108.9. L runs from 0 to
         /// 100; a is positive toward red and negative toward green, and b is positive toward
         /// yellow and negative toward blue, which is how the membership functions below read them.
         /// </summary>
         double[] XYZtoLAB(double[] XYZ)
         {
             double[] LAB = new double[3];
             double var_X = XYZ[0] / 95.05;
             double var_Y = XYZ[1] / 100;
             double var_Z = XYZ[2] / 108.9;
             // Takes the cube root above 0.008856 and the linear segment 7.787·t + 16/116 below
             // it, avoiding the cube root's steep slope near zero. Pure white gives X = 95.05, Y =
             // 100, Z = 108.9, hence 1 for each ratio, L = 100 and a = b = 0.
             if (var_X > 0.008856) var_X = Math.Pow(var_X, (0.3333333333333333));
             else var_X = (7.787 * var_X) + 16.0 / 116;
             if (var_Y > 0.008856) var_Y = Math.Pow(var_Y, (0.3333333333333333));
             else var_Y = (7.787 * var_Y) + 16.0 / 116;
             if (var_Z > 0.008856) var_Z = Math.Pow(var_Z, (0.3333333333333333));
             else var_Z = (7.787 * var_Z) + 16.0 / 116;

             LAB[0] = (116 * var_Y) - 16;
             LAB[1] = 500 * (var_X - var_Y);
             LAB[2] = 200 * (var_Y - var_Z);
             return LAB;
         }
         /// <summary>
         /// Builds fifteen colour-class features: each pixel's Lab values go through the fuzzy
         /// rules, their merge into 15 classes and normalisation to shares, and the results are
         /// averaged over all pixels. When every pixel's shares sum to 1, so do the fifteen
         /// outputs. Every pixel's vector is kept until the end, Height × Width arrays of 15
         /// doubles.
         /// </summary>
         double[] histomam()
         {
             double[] ve = new double[15];
             double[][] ma = new double[simg.Height * simg.Width][];
             for (int i = 0; i < ve.Length; i++)
             {
                 ve[i] = 0;
             }
             IEnumerable<int> heig = Enumerable.Range(0, simg.Height);
             // Rows run in parallel; each task writes only the slots x·Width + v of its own row,
             // and the sums are taken after ForEach returns, so no two tasks touch the same entry.
             System.Threading.Tasks.Parallel.ForEach(heig, x =>
             {
                 for (int v = 0; v < simg.Width; v++)
                 {
                     double[] LAB = XYZtoLAB(RGBtoXYZ(simg[x, v].Blue, simg[x, v].Green, simg[x, v].Red));
                     double[] active = norm(cons(rules(LAB[0], LAB[1], LAB[2])));
                     ma[x * simg.Width + v] = active;
                 }
             });
             for (int u = 0; u < ma.Length; u++)
             {
                 for (int o = 0; o < ve.Length; o++)
                 {
                     ve[o] += ma[u][o];
                 }
             }

             for (int o = 0; o < ve.Length; o++)
             {
                 ve[o] = ve[o] / (simg.Width * simg.Height);
             }
             return ve;
         }
         /// <summary>
         /// Evaluates fuzzy colour rules over L, a and b, with Math.Min as AND and Math.Max as OR,
         /// giving 39 activations that cons merges into 15 classes. Entries 26–32 and 34–36 stay
         /// zero unless their crisp Lab box holds, which gives near-black, mid-tone and bright
         /// greenish-yellow values extra rules. If nothing fires, entry 36 is set to 1, so some
         /// class always has weight.
         /// </summary>
         double[] rules(double l, double a, double b)
         {
             double[] active = new double[39];
             // Each rule here is a plain AND of an L term, an a term and a b term. For the first
             // one, L = 20 with a = b = 0 gives min(0.5, 1, 1) = 0.5.
             active[0] = Math.Min(bmid(b), Math.Min(black(l), amid(a)));
             active[1] = Math.Min(black(l), blueish(b));
             active[2] = Math.Min(gray(l), Math.Min(1 - green(a), blue(b)));
             active[3] = Math.Min(white(l), Math.Min(amid(a), blueish(b)));
             active[4] = Math.Min(white(l), Math.Min(greenish(a), blueish(b)));
             active[5] = Math.Min(black(l), Math.Min(reddish(a), blue(b)));
             active[6] = Math.Min(gray(l), Math.Min(red(a), 1 - blue(b)));
             active[7] = Math.Min(gray(l), Math.Min(reddish(a), bmid(b)));
             active[8] = Math.Min(black(l), Math.Min(reddish(a), yellowish(b)));
             active[9] = Math.Min(gray(l), Math.Min(reddish(a), yellow(b)));
             active[10] = Math.Min(white(l), Math.Min(amid(a), yellow(b)));
             active[11] = Math.Min(white(l), Math.Min(greenish(a), yellow(b)));
             active[12] = Math.Min(gray(l), Math.Min(reddish(a), blueish(b)));
             active[13] = Math.Min(white(l), Math.Min(reddish(a), blueish(b)));
             active[14] = Math.Min(gray(l), Math.Min(amid(a), yellowish(b)));
             active[15] = Math.Min(white(l), Math.Min(reddish(a), yellow(b)));
             active[16] = Math.Min(gray(l), Math.Min(amid(a), bmid(b)));
             active[17] = Math.Min(gray(l), Math.Min(greenish(a), yellow(b)));
             active[18] = Math.Min(white(l), Math.Min(green(a), yellowish(b)));
             active[19] = Math.Min(gray(l), Math.Min(greenish(a), bmid(b)));
             active[20] = Math.Min(gray(l), Math.Min(green(a), blue(b)));
             active[21] = Math.Min(white(l), Math.Min(red(a), yellow(b)));
             active[22] = Math.Min(white(l), Math.Min(reddish(a), bmid(b)));
             active[23] = Math.Min(white(l), Math.Min(amid(a), bmid(b)));
             active[24] = Math.Min(white(l), Math.Min(greenish(a), bmid(b)));
             active[25] = Math.Min(white(l), Math.Min(green(a), blueish(b)));
             active[26] = 0;
             active[27] = 0;
             active[28] = 0;
             active[29] = 0;
             active[30] = 0;
             active[31] = 0;
             active[32] = 0;
             active[34] = 0;
             active[35] = 0;
             active[36] = 0;
             if (l <= 10 && (a >= -20 && a <= 0) && (b >= 0 && b <= 15))
             {
                 // Worked example for L = 5, a = −10, b = 5: black = 0.875, greenish ≈ 0.324 and
                 // yellowish ≈ 0.148. Entry 26 = max(min(0.875, 0.324), 0.148) = 0.324, entry 27 =
                 // min(0.875, 0.226, 0.148) = 0.148 and entry 28 = min(0.875, 0.324, 0.202) =
                 // 0.202, so entry 29 = 0.5 × 0.674 = 0.337.
                 active[26] = Math.Max(Math.Min(black(l), greenish(a)), (yellowish(b)));
                 active[27] = Math.Min(black(l), Math.Min(0.55 - greenish(a), yellowish(b)));
                 active[28] = Math.Min(black(l), Math.Min(greenish(a), 0.35 - yellowish(b)));
                 active[29] = 0.5 * (active[26] + active[27] + active[28]);
             }
             if ((l > 10 && l <= 90) && (a >= -30 && a <= -8) && (b >= 8 && b <= 33.785))
             {
                 active[30] = Math.Min(Math.Max(yellowish(b), greenish(a)), gray(l));
                 active[31] = Math.Min(gray(l), Math.Min(1 - greenish(a), yellowish(b)));
                 active[32] = 0.1 * (active[30] + active[31]);
             }
             active[33] = Math.Min(white(l), Math.Min(greenish(a), yellowish(b)));
             // At a = −30 exactly, both this box and the one above match, and this block then
             // overwrites entry 32 with 0.05 × entry 34.
             if ((l > 10 && l <= 90) && (a <= -30) && (b >= 8 && b <= 33.785))
             {
                 active[34] = Math.Min(gray(l), Math.Min(greenish(a), yellowish(b)));
                 active[32] = 0.05 * active[34];
             }
             if (l > 60 && a <= -67.7454 && b >= 74.253)
             {
                 active[35] = Math.Min(white(l), Math.Min(green(a), yellow(b)));
                 active[36] = 0.2 * active[35];
             }
             active[37] = Math.Min(gray(l), Math.Min(reddish(a), yellowish(b)));
             active[38] = Math.Min(gray(l), Math.Min(greenish(a), blueish(b)));
             double litle = 0;
             //если не сработало ни одно правило то выводим, что это серый цвет
             for (int i = 0; i < active.Length; i++)
             {
                 litle += active[i];
             }
             // The sum is zero only when every activation is zero; the fallback then marks entry
             // 36, which cons folds into class 13.
             if (litle == 0)
             {
                 active[36] = 1;
             }

             return active;
         }
         /// <summary>
         /// Merges the 39 rule activations into 15 colour classes by taking the maximum of each
         /// class's rules (fuzzy OR). Class 0 is max(rule 29, rule 0), class 1 gathers rules 38,
         /// 28, 1, 2, 3 and 4, and class 13 gathers 36, 33 and 23, so the fallback lands there.
         /// Every rule index from 0 to 38 feeds exactly one class.
         /// </summary>
         double[] cons(double[] rule)
         {
             double[] con = new double[]{Math.Max(rule[29], rule[0]),     
            	Math.Max(rule[38],Math.Max(rule[28],Math.Max(rule[1],Math.Max(rule[2],Math.Max(rule[3],rule[4]))))),
                rule[5],Math.Max(rule[27],Math.Max(rule[6],Math.Max(rule[7],rule[8]))),Math.Max(rule[9],Math.Max(rule[10],rule[11])),
                Math.Max(rule[12],rule[13]),Math.Max(rule[37],Math.Max(rule[31],Math.Max(rule[14],rule[15]))),Math.Max(rule[32],rule[16]),
                Math.Max(rule[35],Math.Max(rule[34],Math.Max(rule[30],Math.Max(rule[26],Math.Max(rule[17],rule[18]))))),rule[19],rule[20],rule[21],rule[22],Math.Max(rule[36],Math.Max(rule[33],rule[23])),
                Math.Max(rule[24],rule[25])};
             return con;
         }
         /// <summary>
         /// Scales the class activations to shares that sum to 1: 0.2, 0.6 and 0.2 stay as they
         /// are, while 1 and 1 become 0.5 each. An all-zero input returns all zeros instead of
         /// dividing by zero.
         /// </summary>
         double[] norm(double[] con)
         {
             double[] norm = new double[con.Length];
             double sum = 0;
             for (int i = 0; i < con.Length; i++)
             {
                 sum += con[i];
             }
             if (sum != 0)
             {
                 for (int i = 0; i < con.Length; i++)
                 {
                     norm[i] = con[i] / sum;
                 }
             }
             return norm;
         }
         /// <summary>
         /// Membership of L in black: 1 at L = 0, falling linearly to 0 at L = 40, and 0 above.
         /// </summary>
         double black(double l)
         {
             double blackla = 0;
             if (l <= 40)
             {
                 blackla = (40 - l) / 40;
             }
             return blackla;
         }
         /// <summary>
         /// Membership in gray: a triangle rising from 0 at L = 10 to 1 at L = 50 and back to 0 at
         /// L = 90; L = 30 gives 0.5.
         /// </summary>
         double gray(double l)
         {
             double Terr1;
             if (l >= 10 && l < 50)
             {
                 Terr1 = (l - 10) / 40;
             }
             else if (l >= 50 && l <= 90)
             {
                 Terr1 = (90 - l) / 40;

             }
             else Terr1 = 0;
             return Terr1;
         }
         /// <summary>
         /// Membership in white: 0 up to L = 60, rising linearly to 1 at L = 100.
         /// </summary>
         double white(double l)
         {
             double whitela = 0;

             if (l >= 60)
             {
                 whitela = (l - 60) / 40;

             }
             else whitela = 0;
             return whitela;
         }
         /// <summary>
         /// Membership in green: 0 above a = −30.8594, rising linearly to 1 at a = −86.1884. decr
         /// is not clamped, so a below that bound gives more than 1.
         /// </summary>
         double green(double a)
         {
             double enlighten;
             if (a <= -30.8594)
             {
                 enlighten = decr(-86.1884, -30.8594, a);
             }
             else enlighten = 0;
             return enlighten;
         }
         /// <summary>
         /// Membership in greenish: a triangle on a with feet at −67.7454 and 0 and its peak at
         /// −30.8594; a = −15.43 gives about 0.5.
         /// </summary>
         double greenish(double a)
         {
             double enlighten;
             if (a >= -67.7454 && a <= -30.8594)
             {
                 enlighten = incr(-67.7454, -30.8594, a);
             }
             else if (a > -30.8594 && a <= 0)
             {
                 enlighten = decr(-30.8594, 0, a);
             }
             else enlighten = 0;
             return enlighten;
         }
         /// <summary>
         /// Membership in amid: a narrow triangle on a from −8 to 8, peaking at 0 for near-neutral
         /// colours.
         /// </summary>
         double amid(double a)
         {
             double Ag;
             if (a >= -8 && a <= 0)
             {
                 Ag = incr(-8, 0, a);
             }
             else if (a > 0 && a <= 8)
             {
                 Ag = decr(0, 8, a);
             }
             else Ag = 0;
             return Ag;
         }
         /// <summary>
         /// Membership in reddish: a triangle on a with feet at 0 and 79.7986 and its peak at
         /// 42.9126.
         /// </summary>
         double reddish(double a)
         {
             double Terr2;
             if (a >= 0 && a <= 42.9126)
             {
                 Terr2 = incr(0, 42.9126, a);
             }
             else if (a > 42.9126 && a <= 79.7986)
             {
                 Terr2 = decr(42.9126, 79.7986, a);
             }
             else Terr2 = 0;
             return Terr2;
         }
         /// <summary>
         /// Membership in red: a ramp on a from 0 at 42.9126 to 1 at 98.25, unclamped above.
         /// </summary>
         double red(double a)
         {
             double Terr3;
             if (a >= 42.9126)
             {
                 Terr3 = incr(42.9126, 98.25, a);
             }
             else Terr3 = 0;
             return Terr3;
         }
         /// <summary>
         /// Although the parameter is named a, callers pass b: membership is 1 at b = −107.853,
         /// falls to 0 at −47.151, and is 0 above.
         /// </summary>
         double blue(double a)
         {
             double flush;
             if (a <= -47.151)
             {
                 flush = decr(-107.853, -47.151, a);
             }
             else flush = 0;
             return flush;
         }
         /// <summary>
         /// Membership in blueish, on b: a triangle with feet at −87.619 and 0 and its peak at
         /// −47.151; below −87.619 it is 0 even where blue is high.
         /// </summary>
         double blueish(double a)
         {
             double flush;
             if (a >= -87.619 && a <= -47.151)
             {
                 flush = incr(-87.619, -47.151, a);
             }
             else if (a > -47.151 && a <= 0)
             {
                 flush = decr(-47.151, 0, a);
             }
             else flush = 0;
             return flush;
         }
         /// <summary>
         /// Membership in bmid: the b counterpart of amid, a triangle from −8 to 8 peaking at 0.
         /// </summary>
         double bmid(double a)
         {
             double Bg;
             if (a >= -8 && a <= 0)
             {
                 Bg = incr(-8, 0, a);
             }
             else if (a > 0 && a <= 8)
             {
                 Bg = decr(0, 8, a);
             }
             else Bg = 0;
             return Bg;
         }
         /// <summary>
         /// Membership in yellowish, on b: a triangle with feet at 0 and 74.253 and its peak at
         /// 33.785.
         /// </summary>
         double yellowish(double a)
         {
             double Terr4;
             if (a >= 0 && a <= 33.785)
             {
                 Terr4 = incr(0, 33.785, a);
             }
             else if (a > 33.785 && a <= 74.253)
             {
                 Terr4 = decr(33.785, 74.253, a);
             }
             else Terr4 = 0;
             return Terr4;
         }
         /// <summary>
         /// Membership in yellow, on b: a ramp from 0 at 33.785 to 1 at 94.4877.
         /// </summary>
         double yellow(double a)
         {
             double Terr5;
             if (a >= 33.785)
             {
                 Terr5 = incr(33.785, 94.4877, a);
             }
             else Terr5 = 0;
             return Terr5;
         }
         double amid2(double a)
         {
             double Ag;
             if (a >= -30 && a < -6.353)
             {
                 Ag = 0.00872 * a + 0.2612;
             }
             else if (a >= -6.353 && a <= 0)
             {
                 Ag = incr(-8, 0, a);
             }
             else if (a > 0 && a <= 6.7429)
             {
                 Ag = decr(0, 8, a);
             }
             else if (a > 6.7429 && a <= 20)
             {
                 Ag = -0.0118 * a + 0.237;
             }
             else Ag = 0;
             return Ag;
         }
         double amid4(double a)
         {
             double Ag;
             if (a >= -11 && a <= 0)
             {
                 Ag = incr(-11, 0, a);
             }
             else if (a > 0 && a <= 8)
             {
                 Ag = decr(0, 8, a);
             }
             else Ag = 0;
             return Ag;
         }
         /// <summary>
         /// Linear ramp that is 0 at x = a and 1 at x = b, e.g. incr(0, 33.785, 16.89) ≈ 0.5. There
         /// is no clamping; callers limit x with their own range tests.
         /// </summary>
         double incr(double a, double b, double x)
         {
             x = (x - a) / (b - a);
             return x;
         }
         /// <summary>
         /// Mirror of incr: 1 at x = a and 0 at x = b, likewise unclamped.
         /// </summary>
         double decr(double a, double b, double x)
         {
             x = (b - x) / (b - a);
             return x;
         }
         /// <summary>
         /// Produces the repeat length for slot 46. Categories 1 and 6 give 0 without running the
         /// row analysis. Otherwise Rap supplies six candidate lengths and a category-specific
         /// chooser picks one. proof then reconciles it with the dominant frequency of the column
         /// profile, searched up to bin 20 for categories 4 and 5 and up to bin 50 for categories 2
         /// and 3.
         /// </summary>
         int rapboy(double cat)
         {
             int vrap = 0;
             int result = 0;
             // cat holds an integer parsed from Shape's string, so exact comparison with 1 and 6
             // is reliable.
             if (cat == 1 || cat == 6)
                 result = 0;
             else
             {
                  int[] boys = Rap();
                 if (cat == 5)
                 {
                     vrap = choose30(boys);
                     // The sentinels 500 and 1500 from boy30, boy40 and the choosers become 270,
                     // which proof treats as having no correlation length.
                     if (vrap == 500 || vrap == 1500) vrap = 270;
                     result = proof(freq(21), vrap);
                 }
                 else if (cat == 4)
                 {
                     vrap = choose40(boys);
                     if (vrap == 500 || vrap == 1500) vrap = 270;
                     result = proof(freq(21), vrap);
                 }
                 else if (cat == 3)
                 {
                     vrap = choose60(boys);
                     if (vrap == 500 || vrap == 1500) vrap = 270;
                     result = proof(freq(51), vrap);
                 }
                 else if (cat == 2)
                 {
                     vrap = choose50(boys);
                     if (vrap == 500 || vrap == 1500) vrap = 270;
                     result = proof(freq(51), vrap);
                 }
             }
             // Collapses every large value, including proof's 271, onto 270, so the result is
             // either 270 or below 250.
             if(result>=250)result = 270;
             GC.Collect();

             return result;

         }

         /// <summary>
         /// Reconciles a row-correlation length z with the FFT peak index a, where a cycles across
         /// the 500 columns mean a length of 500/a. With fewer than 2 cycles, short lengths (&lt;
         /// 120) are kept and others become 271; with exactly 2, only lengths ≥ 190 are kept.
         /// Otherwise z is kept when it agrees with 500/a within one cycle, multiplied when it is a
         /// fraction of the FFT length and divided when it is a multiple of it.
         /// </summary>
         int proof(double a, int z)
         {
             double v = Convert.ToDouble(z);
             double g = 0;
             if (a < 2)
             {
                 if (v < 120)
                     g = v;
                 else g = 271;
             }
             else if (a == 2)
             {
                 if (v >= 190)
                     g =v;
                 else g = 270;
             }
             else
             {
                 // With no usable correlation length, the spectrum is trusted only when it shows 5
                 // or more cycles: a = 8 gives Math.Round(62.5) = 62, since Math.Round rounds
                 // halves to even.
                 if (v == 270)
                 {
                     if (a < 5)
                         g = v;
                     else 
                     {
                         g = Math.Round(500 / a);
                     }
                 }
                 else
                 {
                     // h is the cycle count across 500 columns implied by z; z = 50 gives h = 10.
                     double h = 500 / v;
                     if ((Math.Abs(a - h)<1))
                         g = v;
                     else
                     {
                         // For a = 10 and z = 25, h = 20 is off by 10, so k = round(20/10) = 2 and
                         // the result is 50, matching 500/10. For a = 5 and z = 200, h = 2.5 gives
                         // k = round(0.5) = 0, so the other ratio round(5/2.5) = 2 applies and the
                         // result is 100.
                         double k = Math.Round(h / a);
                         if (k > 1)
                         {
                             g = v * k;
                         }
                         else
                         {
                             k = Math.Round(a / h);
                             if (k > 1)
                             {
                                 g = Math.Round(v / k);
                             }
                             else g = v;
                         }
                     }
                 }
             }

             return Convert.ToInt32(g);
         }
         /// <summary>
         /// Finds the dominant low frequency of the column darkness profile. The DFT magnitude
         /// spectrum has its DC term cleared and every bin from fringe on dropped, the kept bins
         /// are normalised to sum to 1, and the first qualifying peak index is returned. The index
         /// counts whole cycles across the picture's width; 1 comes back when no peak qualifies.
         /// </summary>
         double freq(double fringe)
         {
             double[] vara = projecth10();
            double[] pea = fft(vara);
            double Sum = 0;
            // Bin 0 is the mean darkness, which would otherwise dominate every spectrum; clearing
            // it before summing also keeps it out of the normalisation.
            pea[0] = 0;
            double fr = 0;
            for (int o = 0; o < fringe; o++)
                Sum += pea[o];
            for (int o = 0; o < pea.Length; o++)
            {
                // Only bins below fringe are normalised; higher ones are zeroed so the peak search
                // cannot pick them.
                if (o < fringe)
                    pea[o] = pea[o] / Sum;
                else pea[o] = 0;
            }
            fr = FindPeaksfft(pea.ToList(), 4);
            return fr;
         }
         /// <summary>
         /// Computes a plain O(N²) discrete Fourier transform and returns magnitudes divided by N;
         /// 500 samples take 250,000 cosine–sine pairs. The sign of the sine term does not affect
         /// the magnitude. A profile that repeats exactly k times across the width peaks at bin k.
         /// </summary>
         double[] fft(double[] pea)
         {
             double N = pea.Length;
             double[] Re = new double[pea.Length];
             double[] Im = new double[pea.Length];
             for (int k = 0; k < N; k++)
             {
                 Re[k] = 0;
                 Im[k] = 0;
                 for (int n = 0; n < N; n++)
                 {
                     Re[k] += pea[n] * Math.Cos(2 * Math.PI * n * k / N);
                     Im[k] += pea[n] * Math.Sin(2 * Math.PI * n * k / N);
                 }
                 Re[k] = Re[k] / N;
                 Im[k] = Im[k] / N;
             }
             for (int k = 0; k < Re.Length; k++)
                 Re[k] = Math.Sqrt(Re[k] * Re[k] + Im[k] * Im[k]);
             return Re;
         }
         /// <summary>
         /// Returns the index of the first value that is the maximum of its window and at least
         /// 0.05 of the normalised spectrum, or 1 if none is. With rangeOfPeaks = 4, the window for
         /// i &gt; 2 is i − 2 .. i + 1, reaching two entries back and one ahead; for smaller i it
         /// is 0..3, and ties count as peaks.
         /// </summary>
         int FindPeaksfft(IList<double> values, int rangeOfPeaks )
         {

             //Find the peaks
             List<int> array = new List<int>();
             List<double> peakValues = new List<double>();
             int middleIndex = rangeOfPeaks / 2;
             for (int i = 0; i < values.Count; i++)
             {
                 double windowValue = values[i];
                 IEnumerable<double> subRange = values;
                 if (i > middleIndex)
                 {
                     subRange = subRange.Skip(i - middleIndex);
                 }
                 subRange = subRange.Take(rangeOfPeaks);
                 if (subRange.Count() > 0 && windowValue == subRange.Max() && windowValue >= 0.05)
                 {//найдем максимум из всех максимумов во всех окнах
                     peakValues.Add(windowValue);
                     array.Add(i);
                 }
             }
             // The lowest-frequency peak wins, so a strong harmonic is passed over whenever a
             // lower bin also reaches the threshold.
             if (array.ToArray().Length > 0)
                 return array[0];
             else return 1;
        }
        //теперь горизонтали
         double OneLineVar(Image<Gray, byte> grayh)
        {
            // Computes the population variance of all pixels of grayh in two passes, the mean and
            // then the mean squared deviation; Vars calls it on one-row strips.
            double val = 0;
            double var = 0;
            for (int i = 0; i < grayh.Width; i++)
            {
                for (int j = 0; j < grayh.Height; j++)
                {
                    val += grayh[j, i].Intensity;
                }
            }
            val /= grayh.Width * grayh.Height;
            for (int i = 0; i < grayh.Width; i++)
            {
                for (int j = 0; j < grayh.Height; j++)
                {
                    var += (val - grayh[j, i].Intensity) * (val - grayh[j, i].Intensity);
                }
            }
            var /= grayh.Width * grayh.Height;
            return var;
        }
        /// <summary>
        /// Ranks rows by how much their gray values vary. Each row's variance is computed, then
        /// Array.Sort orders the variances ascending and moves the row numbers along with them. The
        /// result lists row indices from the flattest row to the busiest.
        /// </summary>
        int[] Vars()
        {
            Image<Gray, byte> gray2 = simg.Convert<Gray, byte>();
            double[] ars = new double[gray2.Height];
            //cодержит число, мало зависящее от обрезания картинки(номер определенного ранга)
            int[] Rang = new int[gray2.Height];
            for (int i = 0; i < gray2.Height; i++)
            {
                using (Image<Gray, byte> var = gray2.GetSubRect(new Rectangle(0, i, gray2.Width, 1)))
                {
                    ars[i] = OneLineVar(var);
                    Rang[i] = i;
                }
            }
            // The two-array overload sorts ars and permutes Rang in step, so Rang[k] is the row
            // with the k-th smallest variance.
            Array.Sort<double, int>(ars, Rang);

            return Rang;
        }
        /// <summary>
        /// For each listed row (ten are used), measures how well the row matches itself shifted
        /// horizontally. For every overlap width i from 2 to Width − 2, the first i pixels are
        /// correlated with the last i pixels by the normalised correlation coefficient, and three
        /// times the score is stored at index i − 2. A row repeating every p pixels scores high
        /// whenever the shift Width − i is a multiple of p, so the peaks in each array lie p apart.
        /// </summary>
        List<double[]> HorizontalVar(Image<Bgr, byte> gray, int[] index)
        {
            double[] F1, F2, F3, F4;
            
            double[] B1, B2, B3, B4;
            double[] nn1, nn2;
            List<double[]> elements = new List<double[]>();
            int width = gray.Width;
            F1 = new double[width+1];
            F2 = new double[width+1];
            B1 = new double[width+1];
            B2 = new double[width+1];
            nn1 = new double[width+1];
            nn2 = new double[width+1];
            F3 = new double[width + 1];
            F4 = new double[width + 1];
            B3 = new double[width + 1];
            B4 = new double[width + 1];

            // Each array has Width + 1 slots, but only indices 0..Width − 4 are written and the
            // rest stay 0. For a 500-wide picture, index k holds overlap k + 2, which is a shift
            // of 498 − k.
            for (int i = 0; i < gray.Width-1; i++)
            {
                if (i - 2 < F1.Length&&i - 2>=0)
                {
                    Image<Bgr, byte>[] var1 = new Image<Bgr, byte>[index.Length];
                    Image<Bgr, byte>[] var2 = new Image<Bgr, byte>[index.Length];
                    var1[0] = gray.GetSubRect(new Rectangle(0, index[0], i, 1));
                    var1[1] = gray.GetSubRect(new Rectangle(0, index[1], i, 1));
                    var1[2] = gray.GetSubRect(new Rectangle(0, index[2], i, 1));
                    var1[3] = gray.GetSubRect(new Rectangle(0, index[3], i, 1));
                    var1[4] = gray.GetSubRect(new Rectangle(0, index[4], i, 1));
                    var1[5] = gray.GetSubRect(new Rectangle(0, index[5], i, 1));
                    var1[6] = gray.GetSubRect(new Rectangle(0, index[6], i, 1));
                    var1[7] = gray.GetSubRect(new Rectangle(0, index[7], i, 1));
                    var1[8] = gray.GetSubRect(new Rectangle(0, index[8], i, 1));
                    var1[9] = gray.GetSubRect(new Rectangle(0, index[9], i, 1));


                    var2[0] = gray.GetSubRect(new Rectangle(gray.Width - i, index[0], i, 1));
                    var2[1] = gray.GetSubRect(new Rectangle(gray.Width - i, index[1], i, 1));
                    var2[2] = gray.GetSubRect(new Rectangle(gray.Width - i, index[2], i, 1));
                    var2[3] = gray.GetSubRect(new Rectangle(gray.Width - i, index[3], i, 1));
                    var2[4] = gray.GetSubRect(new Rectangle(gray.Width - i, index[4], i, 1));
                    var2[5] = gray.GetSubRect(new Rectangle(gray.Width - i, index[5], i, 1));
                    var2[6] = gray.GetSubRect(new Rectangle(gray.Width - i, index[6], i, 1));
                    var2[7] = gray.GetSubRect(new Rectangle(gray.Width - i, index[7], i, 1));
                    var2[8] = gray.GetSubRect(new Rectangle(gray.Width - i, index[8], i, 1));
                    var2[9] = gray.GetSubRect(new Rectangle(gray.Width - i, index[9], i, 1));

                    // Template and image have the same size, so MatchTemplate yields a single
                    // score from −1 to 1, read at [0, 0]. Multiplied by 3 it lies between −3 and
                    // 3, so FindPeaks' threshold of 0.3 means a coefficient of 0.1.
                    F1[i - 2] = 3*var1[0].MatchTemplate(var2[0], Emgu.CV.CvEnum.TM_TYPE.CV_TM_CCOEFF_NORMED).Data[0, 0, 0];
                    F2[i - 2] = 3*var1[1].MatchTemplate(var2[1], Emgu.CV.CvEnum.TM_TYPE.CV_TM_CCOEFF_NORMED).Data[0,0,0];
                    F3[i - 2] = 3*var1[2].MatchTemplate(var2[2], Emgu.CV.CvEnum.TM_TYPE.CV_TM_CCOEFF_NORMED).Data[0, 0, 0];
                    F4[i - 2] = 3*var1[3].MatchTemplate(var2[3], Emgu.CV.CvEnum.TM_TYPE.CV_TM_CCOEFF_NORMED).Data[0, 0, 0];
                    nn1[i - 2] = 3 * var1[4].MatchTemplate(var2[4], Emgu.CV.CvEnum.TM_TYPE.CV_TM_CCOEFF_NORMED).Data[0, 0, 0];
                    B1[i - 2] = 3 * var1[5].MatchTemplate(var2[5], Emgu.CV.CvEnum.TM_TYPE.CV_TM_CCOEFF_NORMED).Data[0, 0, 0];
                    B2[i - 2] = 3 * var1[6].MatchTemplate(var2[6], Emgu.CV.CvEnum.TM_TYPE.CV_TM_CCOEFF_NORMED).Data[0, 0, 0];
                    B3[i - 2] = 3 * var1[7].MatchTemplate(var2[7], Emgu.CV.CvEnum.TM_TYPE.CV_TM_CCOEFF_NORMED).Data[0, 0, 0];
                    B4[i - 2] = 3 * var1[8].MatchTemplate(var2[8], Emgu.CV.CvEnum.TM_TYPE.CV_TM_CCOEFF_NORMED).Data[0, 0, 0];
                    nn2[i - 2] = 3 * var1[9].MatchTemplate(var2[9], Emgu.CV.CvEnum.TM_TYPE.CV_TM_CCOEFF_NORMED).Data[0, 0, 0];
                    // The twenty strip headers are released at every step, and GC.Collect also
                    // runs at every step, which bounds image memory across the roughly 500 steps.
                    for (int lk = 0; lk < var1.Length; lk++)
                    {
                        var1[lk].Dispose();
                        var2[lk].Dispose();
                    }
                    GC.Collect();
                }
            }
            // The list order matches index[0]..index[9], so elements[k] belongs to the k-th
            // selected row.
            elements.Add(F1); 
            elements.Add(F2);
            elements.Add(F3);
            elements.Add(F4);
            elements.Add(nn1);
            elements.Add(B1);
            elements.Add(B2);
            elements.Add(B3);
            elements.Add(B4);
            elements.Add(nn2);
            GC.Collect();
            return elements;
        }
        /// <summary>
        /// Finds correlation peaks and groups them. A peak is a value that is the largest in its
        /// window (rangeOfPeaks wide, reaching half of that back) and at least 0.3; the first and
        /// last peaks found, and any at index 498, are dropped. Two or more survivors go to Elem
        /// for two spacing groups, one survivor gives [that peak, null], and none gives [null,
        /// null]. Callers read entries 0 and 1 of the result.
        /// </summary>
        IList<IList<int>> FindPeaks(IList<double> values, int rangeOfPeaks)
        {

            //Find the peaks
            List<int> array = new List<int>();
            List<int> elearr = new List<int>();
            List<int> indexEl = new List<int>();
            List<double> elements=new List<double>();
            List<double> elem = new List<double>();
            List<double> peakValues = new List<double>();
            int middleIndex = rangeOfPeaks / 2;
            for (int i = 0; i < values.Count; i++)
            {
                double windowValue = values[i];
                IEnumerable<double> subRange = values;
                if (i > middleIndex)
                {
                    subRange = subRange.Skip(i - middleIndex);
                }
                subRange = subRange.Take(rangeOfPeaks);
                if (subRange.Count() > 0 && windowValue == subRange.Max() && windowValue >= 0.3)
                {//найдем максимум из всех максимумов во всех окнах
                    elements.Add(windowValue);
                    array.Add(i);
                }       
            }
            for (int i = 1; i < array.ToArray().Length-1; i++)
            {
                    if (array[i] != 498)
                    {
                        elem.Add(elements[i]);
                        elearr.Add(array[i]);
                    }
            }
            if (elearr.ToArray().Length > 1)
            {
                IList<IList<int>> peaks = Elem(elearr, elem);
                if (peaks.ToArray().Length == 1)
                    peaks.Add(null);
                return peaks;
            }
            else if (elearr.ToArray().Length == 1)
            {
                List<IList<int>> peaks = new List<IList<int>>();
                peaks.Add(elearr);
                peaks.Add(null);
                return peaks;
            }
            else
            {
                List<IList<int>> peaks = new List<IList<int>>();
                peaks.Add(null);
                peaks.Add(null);
                return peaks;
            }
        }
        /// <summary>
        /// Splits peak positions into two groups of evenly spaced peaks of similar height. The
        /// first group grows from the tallest peak lying between 35 and 465: one partner fixes a
        /// spacing mes, and EleRec adds further peaks at that spacing. Its members are then removed
        /// from peaks and highs, which are the caller's lists, and the second group is built the
        /// same way from what remains. A group with no seed contains [1], and both groups are [1]
        /// when there are 80 or more peaks or two peaks lie less than 2 apart.
        /// </summary>
        IList<IList<int>>Elem(List<int>peaks,List<double>highs)
        {
            double max, max1,mes,mes1;//максимумы элементов и мера
            List<int> ele = new List<int>();//массив подходящих по мере элементов
            List<int> ele1 = new List<int>();
            List<int> rest=new List<int>();
            
            List<IList<int>> elements = new List<IList<int>>();
            max = 0;
            mes = 0;
            max1 = 0;
            mes1 = 0;
            int or,fl=0;
            // fl flags crowded peaks: two successive positions that differ by less than 2.
            for (or = 1; or < peaks.ToArray().Length; or++)
            {
                if (System.Math.Abs(peaks[or] -peaks[or-1]) < 2)
                {
                    fl = 1;
                    break;
                }
            }
            if (peaks.ToArray().Length < 80 && fl == 0)
            {
                double val = 0;
                int ind = 0;
                int inEl = 0;
                for (int i = 0; i < peaks.ToArray().Length; i++)
                {
                    rest.Add(i);
                }
                // Because the test is highs[i] >= val, a later peak of equal height replaces an
                // earlier one, so ties pick the rightmost. val stays 0 only when no peak lies
                // strictly between 35 and 465.
                for (int i = 0; i < peaks.ToArray().Length; i++)
                {
                    if ( peaks[i] > 35 && peaks[i] < 465 && highs[i] >= val && (highs[i] >= val ))
                    {
                        ind = peaks[i];
                        val = highs[i];
                        inEl = i;
                    }
                }
                if (val != 0)
                {
                    ele.Add(ind);
                    max = val;
                    rest.Remove(inEl);
                    int h = 0;
                    // A seed left of 250 looks for its partner to the right first, otherwise to
                    // the left first, and falls back to the other side. The nearest qualifying
                    // peak in scan order is taken; it may be at most 0.5 lower or 0.3 higher than
                    // the seed, and max becomes the mean of the two heights.
                    if (ind < 250)
                        h = 1;
                    if (h == 1)
                    {
                        int invar = 0;
                        for (int i = inEl+1; i < peaks.ToArray().Length; i++)
                        {
                            if (max - highs[i] <= 0.5 && highs[i] - max <= 0.3)
                            {
                                mes = System.Math.Abs(peaks[i] - ind);
                                ele.Add(peaks[i]);
                                max = (max + highs[i]) / 2;
                                rest.Remove(i);
                                invar = 1;
                                break;
                            }
                        }
                        if (invar == 0)
                        {
                            for (int i = inEl - 1; i >= 0; i--)
                            {
                                if (max - highs[i] <= 0.5 && highs[i] - max <= 0.3)
                                {
                                    mes = System.Math.Abs(peaks[i] - ind);
                                    ele.Add(peaks[i]);
                                    max = (max + highs[i]) / 2;
                                    rest.Remove(i);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        int invar = 0;
                        for (int i = inEl - 1; i >= 0; i--)
                        {
                            if (max - highs[i] <= 0.5 && highs[i] - max <= 0.3)
                            {
                                mes = System.Math.Abs(peaks[i] - ind);
                                ele.Add(peaks[i]);
                                max = (max + highs[i]) / 2;
                                rest.Remove(i);
                                invar = 1;
                                break;
                            }
                        }
                        if (invar == 0)
                        {
                            for (int i = inEl + 1; i < peaks.ToArray().Length; i++)
                            {
                                if (max - highs[i] <= 0.5 && highs[i] - max <= 0.3)
                                {
                                    mes = System.Math.Abs(peaks[i] - ind);
                                    ele.Add(peaks[i]);
                                    max = (max + highs[i]) / 2;
                                    rest.Remove(i);
                                    break;
                                }
                            }
                        }
                    }
                //рекурсивная функция,продолжаем собирать элементы,отвечающие заданным параметрам


                    ele = EleRec(ele, rest, max, mes, peaks, highs, 1);
                }
                else
                {
                    // With no central seed, [1] becomes the first group and also starts the second
                    // group, which that group's own search may then extend.
                    ele.Add(1);
                    ele1.Add(1);
                }
                ind = 0;
                inEl = 0;
                val = 0;

                List<int> arr1 = new List<int>();
                List<int> nul1 = new List<int>();
                for (int mu = 0; mu < rest.ToArray().Length; mu++)
                {
                    arr1.Add(rest[mu]);
                }
                //удаление пиков,связанных с первой группой
                for (int lu = 0; lu < ele.ToArray().Length; lu++)
                {
                    // Removes by value from peaks, and the height at the same index from highs, so
                    // that indices into highs for the second group still line up with peaks.
                    if (peaks.Contains(ele[lu])) highs.RemoveAt(peaks.IndexOf(ele[lu]));
                    peaks.Remove(ele[lu]);
                }


                rest.Clear();
                // rest is rebuilt as every index of the shortened lists, since the old indices no
                // longer match them.
                for (int i = 0; i < peaks.ToArray().Length; i++)
                {
                    rest.Add(i);
                }
                for (int i = 0; i < peaks.ToArray().Length; i++)
                {
                    if ( peaks[i] > 35 && peaks[i] < 465 && highs[i] >= val && (highs[i] >= val))
                    {
                        ind = peaks[i];
                        val = highs[i];
                        inEl =i;
                    }
                }
                if (val != 0)
                {
                    ele1.Add(ind);
                    max1 = val;
                    rest.Remove(inEl);
                    int h1 = 0;
                    if (ind < 250)
                        h1 = 1;
                    if (h1 == 1)
                    {
                        int invar = 0;
                        for (int i = inEl+1; i < peaks.ToArray().Length; i++)
                        {
                            if (max1 - highs[i] <= 0.5 && highs[i] - max1 <= 0.3)
                            {
                                mes1 = System.Math.Abs(peaks[i] - ind);
                                ele1.Add(peaks[i]);
                                max1 = (max1 + highs[i]) / 2;
                                rest.Remove(i);
                                invar = 1;
                                break;
                            }
                        }
                        if (invar == 0)
                        {
                            for (int i = inEl - 1; i >= 0; i--)
                            {
                                if (max1 - highs[i] <= 0.5 && highs[i] - max1 <= 0.3)
                                {
                                    mes1 = System.Math.Abs(peaks[i] - ind);
                                    ele1.Add(peaks[i]);
                                    max1 = (max1 + highs[i]) / 2;
                                    rest.Remove(i);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        int invar = 0;
                        for (int i = inEl - 1; i >= 0 ; i--)
                        {
                            if (max1 - highs[i] <= 0.5 && highs[i] - max1 <= 0.3)
                            {
                                mes1 = System.Math.Abs(peaks[i] - ind);
                                ele1.Add(peaks[i]);
                                max1 = (max1 + highs[i]) / 2;
                                rest.Remove(i);
                                invar = 1;
                                break;
                            }
                        }
                        if (invar == 0)
                        {
                            for (int i = inEl + 1; i < peaks.ToArray().Length; i++)
                            {
                                if (max1 - highs[i] <= 0.5 && highs[i] - max1 <= 0.3)
                                {
                                    mes1 = System.Math.Abs(peaks[i] - ind);
                                    ele1.Add(peaks[i]);
                                    max1 = (max1 + highs[i]) / 2;
                                    rest.Remove(i);
                                    break;
                                }
                            }
                        }
                    }
                    ele1 = EleRec(ele1, rest, max1, mes1, peaks, highs, 1);
                }
                else
                {
                    ele1.Add(1);
                }
            }
            else
            {
                ele.Add(1);
                ele1.Add(1);
            }
            // Both groups are returned in ascending position order; the seed, added first, ends up
            // wherever its position falls.
            int[] alf = ele.ToArray();
            Array.Sort(alf);
            ele = alf.ToList();
            int[] ppи = ele1.ToArray();
            Array.Sort(ppи);
            ele1 = ppи.ToList();
            elements.Add(ele);
            elements.Add(ele1);
            return elements;
        }
        /// <summary>
        /// Grows a group of evenly spaced peaks until a pass adds nothing. Each pass compares every
        /// member present at the start with every remaining candidate in ind. A candidate joins
        /// when its height is at most 0.5 below or 0.9 above the running mean height max, and its
        /// distance to that member lies strictly within mes ± 5.
        /// </summary>
        List<int> EleRec(List<int> ele, List<int> ind, double max, double mes, List<int> peaks, List<double> highs, int flag)
        {
            if (flag == 1)
            {
                flag = 0;
                {
                    List<int> rest1 = new List<int>();
                    // rest1 copies the candidate indices, so removing a joined candidate from ind
                    // does not disturb the foreach loop.
                    for (int i = 0; i < ind.ToArray().Length; i++)
                    {
                        rest1.Add(ind[i]);
                    }
                    // len is fixed before the pass, so members added during this pass serve as
                    // anchors only in the next recursive call.
                    int len = ele.ToArray().Length;
                    for (int i = 0; i < len; i++)
                    {
                        foreach (int j in rest1)
                        {
                            if ((max - highs[j] <= 0.5 && highs[j] - max <= 0.9) && (System.Math.Abs(ele[i] - peaks[j]) < mes + 5 && System.Math.Abs(ele[i] - peaks[j]) > mes - 5))
                            {
                                // These are running means weighted by group size: with mes = 50
                                // and two members, a candidate 52 away moves mes to (50·2 + 52)/3
                                // ≈ 50.67.
                                max = (max * (ele.ToArray().Length) + highs[j]) / (ele.ToArray().Length + 1);
                                mes = (mes * (ele.ToArray().Length) + System.Math.Abs(ele[i] - peaks[j])) / (ele.ToArray().Length + 1);
                                ele.Add(peaks[j]);
                                ind.Remove(j);
                                flag = 1;
                            }
                        }
                    }
                    // Recursion ends once a pass joins nothing: flag stays 0, and the next call
                    // returns ele at once.
                    ele = EleRec(ele, ind, max, mes, peaks, highs, flag);
                }
            }
            return ele;
        }
        /// <summary>
        /// Overlays the peak positions of all ten rows into a 501-bin vote count. Each peak votes
        /// for its own bin and both neighbours, so positions that differ by one pixel between rows
        /// still coincide. null groups are skipped, and a position of 500 votes for 499 and 500
        /// only.
        /// </summary>
        int[] Tot(List<IList<int>> raps)
        {
            int[] tot1 = new int[501];
            int lol = 0;
            for (int i = 0; i < tot1.Length; i++)
            {
                tot1[i] = 0;
            }
            for (lol = 0; lol < raps.ToArray().Length; lol++)
            {
                if (raps[lol] != null)
                {
                    for (int i = 0; i < raps[lol].ToArray().Length; i++)
                    {
                        int col = raps[lol][i];
                        if ((col - 1) >= 0)
                            tot1[col - 1]++;
                        tot1[col]++;
                        if ((col + 1) < tot1.Length)
                            tot1[col + 1]++;
                    }
                }
            }
        
            return tot1;
        }
        /// <summary>
        /// Picks the positions where at least three votes meet. Scanning left to right, it records
        /// the first bin that reaches 3 and then passes over the next six bins (five counted, then
        /// one used to reset), so recorded positions are at least 7 apart. Peaks at 100 in three
        /// rows give 3 votes at 99, 100 and 101, and 99 is recorded.
        /// </summary>
        int[] These(int[]pea)
        {
            List<int> tosum = new List<int>();
            int is0 = 0;
            for (int i = 0; i < pea.Length; i++)
            {
                if (pea[i]>=3&&is0==0)
                {
                    tosum.Add(i);
                    is0++;
                }
                else if (is0 < 6 && is0>0)
                {
                    is0++;
                }
                else is0 = 0;
            }
            return tosum.ToArray();
        }
        /// <summary>
        /// Turns recorded positions into one repeat length, with 1500 and 500 as sentinel values.
        /// With more than three positions, the gaps between neighbours among the first 15 are
        /// grouped when within 5 of a group's running mean, and the largest group's mean wins
        /// unless gap × count ≤ 100. Positions 100, 150, 201, 250 and 300 give gaps of 50, 51, 49
        /// and 50, one group of 4, so the result is 50. Fewer positions follow the rules below, and
        /// none at all gives 1500.
        /// </summary>
        int boy30(int[]tep)
        {
            List<int> counts = new List<int>();
            List<double> diff = new List<double>();
            int ind = 0;
            int box = 0;
            if (tep.Length > 3)
            {
                counts.Add(1); diff.Add(tep[1] - tep[0]);
                for (int i = 2; i < 15 && i < tep.Length; i++)
                {
                    int isNone = 0;
                    for (int j = 0; j < diff.ToArray().Length; j++)
                    {
                        if (System.Math.Abs(System.Math.Abs(tep[i] - tep[i - 1]) - diff[j]) <= 5)
                        {
                            diff[j] = (counts[j] * diff[j] + tep[i] - tep[i - 1]) / (counts[j] + 1);
                            counts[j] = counts[j] + 1;
                            isNone = 1;
                            break;
                        }
                    }
                    if (isNone == 0)
                    {
                        diff.Add(tep[i] - tep[i - 1]);
                        counts.Add(1);
                    }
                }
                ind = counts.IndexOf(counts.Max());
                box = (int)diff[ind];
                //проверка на выброс
                if (box * counts.Max() <= 100)// эмпирическое значение
                {
                    box = 1500;
                }
            }
            else if (tep.Length == 3)
            {
                // With three positions, two similar gaps (within 7) are averaged, a first gap at
                // most a fifth of the second is merged into it, and otherwise the larger gap is
                // taken. Positions 100, 150 and 202 give (50 + 52)/2 = 51, which is ≤ 90 and so
                // becomes 1500.
                int sum1 = tep[1] - tep[0];
                int sum2 = tep[2] - tep[1];
                if (System.Math.Abs(sum1 - sum2) <= 7)
                {
                    box = (sum1 + sum2) / 2;
                }
                else if (sum1 <= sum2 * 0.2)
                {
                    box = sum1 + sum2;
                }
                else box = System.Math.Max(sum1,sum2);

                if(box<=90)
                    box = 1500;
                else if(box>=250)
                    box = 500;
            }
            else if (tep.Length == 2)
            {
                // With two positions, a gap of 120 or less is replaced by 500 minus the second
                // position, its distance to the end of the 500-slot range.
                box = tep[1] - tep[0];
                if (box <= 120)
                {
                    box = 500-tep[1];
                }
                if(box<=90)
                    box = 1500;
                else if(box>=250)
                    box = 500;
            }
            else if (tep.Length == 1)
            {
                // A single position gives 500 minus that position, and here lengths up to 120
                // count as unusable.
                box = 500 - tep[0];
                if(box<=120)
                    box = 1500;
                else if(box>=250)
                    box = 500;
            }
            else
            {
                box = 1500;
            }
            return box;
        }
        /// <summary>
        /// Works like boy30 but more strictly: gaps are grouped within 2, up to 49 positions are
        /// used, and the outlier limit is gap × count ≤ 40. Three positions take the smaller gap
        /// when the two disagree and apply no range mapping, and fewer than three give 1500.
        /// </summary>
        int boy40(int[]tep)
        {
            List<int> counts = new List<int>();
            List<double> diff = new List<double>();
            int ind = 0;
            int box = 0;
            if (tep.Length > 3)
            {
                counts.Add(1); diff.Add(tep[1] - tep[0]);
                for (int i = 2; i < 50 && i < tep.Length; i++)
                {
                    int isNone = 0;
                    for (int j = 0; j < diff.ToArray().Length; j++)
                    {
                        if (System.Math.Abs(System.Math.Abs(tep[i] - tep[i - 1]) - diff[j]) <= 2)
                        {
                            diff[j] = (counts[j] * diff[j] + tep[i] - tep[i - 1]) / (counts[j] + 1);
                            counts[j] = counts[j] + 1;
                            isNone = 1;
                            break;
                        }
                    }
                    if (isNone == 0)
                    {
                        diff.Add(tep[i] - tep[i - 1]);
                        counts.Add(1);
                    }
                }
                ind = counts.IndexOf(counts.Max());
                box = (int)diff[ind];
                //проверка на выброс
                if (box * counts.Max() <= 40)
                    box = 1500;
            }
            else if (tep.Length == 3)
            {
                int sum1 = tep[1] - tep[0];
                int sum2 = tep[2] - tep[1];
                if (System.Math.Abs(sum1 - sum2) <= 7)
                {
                    box = (sum1 + sum2) / 2;
                }
                else if (sum1 <= sum2 * 0.2)
                {
                    box = sum1 + sum2;
                }
                else box = System.Math.Min(sum1, sum2);
            }
            else
            {
                box = 1500;
            }
            return box;
        }
        /// <summary>
        /// Estimates candidate repeat lengths from row self-correlation. The ten rows ranked just
        /// below median variance are correlated with their own shifts, and peaks are found with
        /// windows of 10, 20 and 30. For each window, the rows' first and second spacing groups are
        /// voted into bins, reduced to positions by These and turned into one length each. The
        /// result is window 10 groups 1 and 2, then window 20, then window 30, with 1500 or 500
        /// marking no usable length.
        /// </summary>
        int[] Rap()
        {
            //получение средней строки
            int[] Rang = Vars();
            List<double[]> elements = new List<double[]>();
            List<IList<int>> peaks = new List<IList<int>>();
            List<IList<int>> peaks1 = new List<IList<int>>();
            List<IList<int>> peaks2 = new List<IList<int>>();
            List<IList<int>> peaks3 = new List<IList<int>>();
            List<IList<int>> peaks4 = new List<IList<int>>();
            List<IList<int>> peaks5 = new List<IList<int>>();
            int[] Rang1 = new int[10];
            // For 500 rows this takes rank positions 240..249, rows of middle variance that are
            // neither the flattest nor the busiest.
            for (int i = Rang.Length/2-10; i < Rang.Length / 2; i++)
		    {
			    Rang1[i-Rang.Length/2+10] = Rang[i];
		    }
            elements = HorizontalVar(simg, Rang1);
            
            for (int i = 0; i < 10; i++)
            {
                // The same correlation array is searched with three window widths; a wider window
                // needs a value to beat more neighbours, so fewer peaks qualify.
                IList<IList<int>> peak = FindPeaks(elements[i].ToList<double>(), 10);
                IList<IList<int>> peakr = FindPeaks(elements[i].ToList<double>(), 20);
                IList<IList<int>> peako = FindPeaks(elements[i].ToList<double>(), 30);
                peaks.Add(peak[0]);
                peaks1.Add(peak[1]);
                peaks2.Add(peakr[0]);
                peaks3.Add(peakr[1]);
                peaks4.Add(peako[0]);
                peaks5.Add(peako[1]);
            }
            int[] tot1 = new int[501];
            int[] tot2 = new int[501];
            int[] tot3 = new int[501];
            int[] tot4 = new int[501];
            int[] tot5 = new int[501];
            int[] tot6 = new int[501];
            tot1 = Tot(peaks);
            tot2 = Tot(peaks1);
            tot3 = Tot(peaks2);
            tot4 = Tot(peaks3);
            tot5 = Tot(peaks4);
            tot6 = Tot(peaks5);
            int[] tep1 = These(tot1);
            int[] tep2 = These(tot2);
            int[] tep3 = These(tot3);
            int[] tep4 = These(tot4); 
            int[] tep5 = These(tot5);
            int[] tep6 = These(tot6);
            // The window-10 groups go through the stricter boy40, the wider windows through boy30.
            int box1 = boy40(tep1);
            int box2 = boy40(tep2);
            int box3 = boy30(tep3);
            int box4 = boy30(tep4);
            int box5 = boy30(tep5);
            int box6 = boy30(tep6);
            return new int[]{box1, box2, box3, box4, box5, box6};
        }
        /// <summary>
        /// Picks the candidate for category 5: the first group of windows 10, 20 and 30, then the
        /// second groups of windows 10 and 20, and finally window 30's second group even if it is
        /// the 1500 sentinel.
        /// </summary>
        int choose30(int[] boys)
        {
            int box = 0;
            if (boys[0] != 1500)
                box = boys[0];
            else if (boys[2] != 1500)
                box = boys[2];
            else if (boys[4] != 1500)
                box = boys[4];
            else if (boys[1] != 1500)
                box = boys[1];
            else if (boys[3] != 1500)
                box = boys[3];
            else  box = boys[5];
            return box;
        }
        /// <summary>
        /// Picks the candidate for category 4: the first non-sentinel candidate of at least 10,
        /// trying the window-20 and window-30 first groups, then window 10's, then the second
        /// groups; 1500 when none qualifies.
        /// </summary>
        int choose40(int[] boys)
        {
            int box = 0;
            if (boys[2] != 1500 && boys[2] >= 10)
                box = boys[2];
            else if (boys[4] != 1500 && boys[4] >= 10)
                box = boys[4];
            else if (boys[0] != 1500 && boys[0] >= 10)
                box = boys[0];
            else if (boys[3] != 1500 && boys[3] >= 10)
                box = boys[3];
            else if (boys[5] != 1500 && boys[5] >= 10)
                box = boys[5];
            else if (boys[1] != 1500 && boys[1] >= 10)
                box = boys[1];
            else box = 1500;
            return box;
        }
        /// <summary>
        /// Picks the candidate for category 2 in the same order as choose30, but the last candidate
        /// is checked too, and 15 is returned when all six are 1500.
        /// </summary>
        int choose50(int[] boys)
        {
            int box = 0;
            if (boys[0] != 1500)
                box = boys[0];
            else if (boys[2] != 1500)
                box = boys[2];
            else if (boys[4] != 1500)
                box = boys[4];
            else if (boys[1] != 1500)
                box = boys[1];
            else if (boys[3] != 1500)
                box = boys[3];
            else if (boys[5] != 1500)
                box = boys[5];
            else box = 15;
            return box;
        }
        /// <summary>
        /// Picks the candidate for category 3, trying only the window-20 and window-30 groups; it
        /// needs at least 40 from window 20 or at least 13 from window 30, and gives 1500
        /// otherwise.
        /// </summary>
        int choose60(int[] boys)
        {
            int box = 0;
            if (boys[2] != 1500 && boys[2] >= 40)
                box = boys[2];
            else if (boys[4] != 1500 && boys[4] >= 13)
                box = boys[4];
            else if (boys[3] != 1500 && boys[3] >= 40)
                box = boys[3];
            else if (boys[5] != 1500 && boys[5] >= 13)
                box = boys[5];
            else box = 1500;
            return box;
        }
        /// <summary>
        /// Builds the fuzzy membership matrices once per instance. The X arrays are integer grids
        /// over each Lab channel's histogram bins, and the starting centres are spread evenly: L
        /// uses 5, 15, …, 95 over 0..100, a uses 9, 27, …, 171 over 0..184, and b uses 10, 30, …,
        /// 190 over 0..202. Matr then refines the centres by fuzzy c-means with m = 2 and tolerance
        /// 1e-10, replacing the arrays allocated above. Since this runs iterative clusterings,
        /// reusing one instance avoids repeating the cost.
        /// </summary>
        public klib()
        {
            u1 = new double[v1.Length, X1.Length];
            u2 = new double[v2.Length, X2.Length];
            u3 = new double[v3.Length, X3.Length];


            for (int i = 0; i < X1.Length; i++)
            {
                X1[i] = i;
            }
            for (int i = 0; i < 10; i++)
            {
                v1[i] = 5 + 10 * i;
            }
            for (int i = 0; i < X2.Length; i++)
            {
                X2[i] = i;
            }
            for (int i = 0; i < 10; i++)
            {
                v2[i] = 9 + 18 * i;
            }
            for (int i = 0; i < X3.Length; i++)
            {
                X3[i] = i;
            }
            for (int i = 0; i < 10; i++)
            {
                v3[i] = 10 + 20 * i;
            }
            for (int i = 0; i < Xg.Length; i++)
            {
                Xg[i] = i;
            }
            for (int i = 0; i < 10; i++)
            {
                vg[i] = 13 + 26 * i;
            }
            u1 = Matr(2, 1e-10, X1, ref v1);
            u2 = Matr(2, 1e-10, X2, ref v2);
            u3 = Matr(2, 1e-10, X3, ref v3);
            ug = Matr(2, 1e-10, Xg, ref vg);
        }
        /// <summary>
        /// Public entry point. The picture is copied into a Bitmap and a BGR image held in simg,
        /// which every helper reads. Only a 500 × 500 picture is analysed; any other size returns
        /// 47 zeros. Slot 0 holds the category 1–6 from Shape, slots 1–30 the Lab cluster shares,
        /// slots 31–45 the fifteen colour-class shares, and slot 46 the repeat length from rapboy,
        /// which reads slot 0.
        /// </summary>
        public double[] ExtractFeatures(System.Drawing.Image InImage)
        {
            Bitmap im1 = new Bitmap(InImage);
            simg= new Image<Bgr, byte>(im1);
            

            double[] masdata = new double[47];//массив выходных данных
            // Constants downstream depend on this size, among them 500 in proof, 250 and 465 in
            // Elem, 498 in FindPeaks and the 501 vote bins.
            if (simg.Width == 500 && simg.Height == 500)
            {
                masdata[0] = double.Parse(Shape());
            double[] Hist = Histolab();
            double[] Histom = histomam();
            for (int i = 0; i < 30; i++)
            {
                masdata[i + 1] = Hist[i];
            }
            for (int i = 0; i < 15; i++)
            {
                masdata[i + 31] = Histom[i];
            }
            masdata[46] = rapboy(masdata[0]);
            }
            else
            {

                for (int i = 0; i < (masdata.Length); i++)
                {
                    masdata[i] = 0;
                }
            }
            // simg is disposed here, so the helpers have no picture outside ExtractFeatures; the
            // next call assigns a fresh one.
            im1.Dispose();
            simg.Dispose();
            GC.Collect();
            return masdata;
        }
    }
}
