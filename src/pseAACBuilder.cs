using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;

namespace pseaac
{
    public class pseAACBuilder
    {
        public Dictionary<string, Dictionary<char, double>> attrList;       //all attributes loaded from file                                            
        public Dictionary<string, Dictionary<char, double>> effAttrList;    //the attributes after applying selection mask
        public int[] attrMasks;                                             //the selection mask
        public char[] syms;                                                 //the 20 standard symbols
        public int lambda;
        public double w;
        public bool useAAC;
        public bool useDIP;
        public bool usePSE;
        public pseaacType pseType;
        public bool useW;
        public int cntSegs;

        //Loading raw attributes from aaindex format data.
        //All raw data were loaded into attribute dictionaries.
        public Dictionary<string, Dictionary<char, double>> loadAttr()
        {
            Dictionary<string, Dictionary<char, double>> attrList = new Dictionary<string, Dictionary<char, double>>();
            StreamReader sr = new StreamReader(new MemoryStream(pseaac_res.aaindex, false));        
            // The first line lists the residue symbols by column; token 0 is the attribute name,
            // so symbol i+1 goes with data column i+1.
            string[] syms = sr.ReadLine().Trim().Split("\t".ToArray());        //parse the first line
            string[] data;
            string aName;
            int len,i;
            while (!sr.EndOfStream)
            {
                data = sr.ReadLine().Trim().Split("\t".ToArray());  //break one line into tokens
                aName = data[0];                                    //the first token is the name
                if (!attrList.ContainsKey(aName))                   //if the name is not in dictionary
                    attrList.Add(aName, new Dictionary<char, double>());    //add a dictionary for that name
                // The last token of each line is left out of the values; queryall prints it as the
                // attribute's description.
                len = data.Length - 2;                              //the size is total length minus 2
                for (i = 0; i < len; i++)   //enumerate all of the data                              //for each sym
                {
                    // If an attribute name appears twice, its first value for each symbol is kept
                    // and later ones are ignored.
                    if (!attrList[aName].ContainsKey(syms[i + 1][0]))   //if the symbol is not in dictinoary
                        if (!data[i + 1].Equals("NA"))
                            attrList[aName].Add(syms[i + 1][0], double.Parse(data[i + 1], CultureInfo.InvariantCulture)); //add value into dictionary
                        else
                            attrList[aName].Add(syms[i + 1][0], 0);     //else NA is encountered, since pos and neg are balanced so make it 0
                }
            }
            sr.Close();
            //normalization
            //enumerate all loaded attributes again
            double avg, avg2, sda;
            char[] attrVals;
            foreach (string attrkey in attrList.Keys)           //calclate average and standard deviation of each dictionary
            {
                avg = attrList[attrkey].Values.Average();
                avg2 = attrList[attrkey].Values.Average(x => x * x);
                // Population standard deviation from E[x^2] - E[x]^2. For values 1, 2 and 3: avg
                // 2, avg2 14/3, sda about 0.816. If every value is equal, sda is 0 and the
                // division gives NaN or infinity.
                sda = Math.Sqrt(avg2 - avg * avg);
                attrVals = attrList[attrkey].Keys.ToArray();
                for (i = 0; i < attrVals.Length; i++)           //modify each element
                {
                    // Each attribute becomes a z-score over its own symbols, so attributes on
                    // different scales count equally in the pseudo terms.
                    attrList[attrkey][attrVals[i]] = (attrList[attrkey][attrVals[i]] - avg) / sda;
                }
            }
            // The symbol order comes from the first attribute's keys, which are in file column
            // order. It fixes the index order of AAC, and of DIP, which assumes exactly 20
            // symbols.
            this.syms = attrList.First().Value.Keys.ToArray();
            effAttrList = new Dictionary<string, Dictionary<char, double>>();
            return attrList;
        }

        //return the names of all attributes
        public string[] queryAttrNames()
        {
            return attrList.Keys.ToArray();
        }

        //masks - a binary array
        //a mask selects attributes to be used in calculation
        public void maskAttrs(int[] masks)
        {
            // A mask of the wrong length is dropped silently, and attrMasks keeps its previous
            // value, which may be null.
            if (masks.Length != attrList.Count) //if mask length is not equal to attribute list
                return;
            attrMasks = new int[masks.Length];
            for (int i = 0; i < masks.Length; i++)
                attrMasks[i] = masks[i];
        }

        //AAC - Amino Acid Composition
        private double[] aac(string src)
        {
            double[] r = new double[syms.Length];   //each one represent for a value
            int len = src.Length;   //source string's length
            int newlen = len;
            for (int i = 0; i < len; i++)       //enumerate all chars
            {
                int k = Array.IndexOf(syms, src[i]);//the index in syms
                if (k != -1) //if the char can be found in syms
                    r[k]++; //increase the count on corresponding item
                else
                    newlen--;   //the real length need to be decreased
            }
            // Frequencies are divided by the count of recognised residues only. A segment with
            // none divides by zero and gives NaN.
            for (int i = 0; i < r.Length; i++)
                r[i] /= newlen;
            return r;
        }

        //Pse-AAC - pseudo amino acid composition
        private double[] pseType1(string src)
        {
            int cntLambda = lambda;     //PseAAC counting limit
            int cntRows = src.Length;
            double[] r = new double[cntLambda];

            // With the default Classic selection (H1, H2, M), weightSum is 3, so each term is the
            // mean squared difference over the selected attributes.
            double weightSum = attrMasks.Sum();
            for (int cntLambda_iter = 0; cntLambda_iter < cntLambda; cntLambda_iter++)
            {
                int j = cntLambda_iter + 1;
                int invalidCharCnt = 0;
                // Pairs are residues j apart, so there are length - j pairs. If the segment is no
                // longer than j, the loop does not run and the term stays 0.
                for (int row = 0; row < cntRows - j; row++)
                {
                    char c1 = src[row];
                    char c2 = src[row + j];
                    if (!syms.Contains(c1) || !syms.Contains(c2))
                    {
                        invalidCharCnt++;
                        continue;
                    }
                    double vec = 0;
                    double diff = 0;
                    foreach (string attrName in effAttrList.Keys)
                    {
                        diff = effAttrList[attrName][c1] - effAttrList[attrName][c2];
                        vec += diff * diff / weightSum;
                    }
                    r[cntLambda_iter] += vec;
                }
                // The divisor counts only valid pairs. If there are none, the term stays 0 instead
                // of dividing by zero.
                if (cntRows - j - invalidCharCnt != 0)
                    r[cntLambda_iter] /= (cntRows - j - invalidCharCnt);
            }
            return r;
        }

        private double[] pseType2(string src)
        {
            int cntLambda = lambda; //PseAAC counting limit
            int cntRows = src.Length;
            double weightSum = attrMasks.Sum();
            // There is one value for each lag and each selected attribute, ordered lag first and
            // attribute second. With lambda 10 and two attributes, that is 20 values.
            double[] r = new double[cntLambda * (int)weightSum];
            int r_p = 0;
            for (int cntLambda_iter = 0; cntLambda_iter < cntLambda; cntLambda_iter++)
            {
                int j = cntLambda_iter + 1;
                int invalidCharCnt;
                int len = cntRows - j;
                foreach (string attrName in effAttrList.Keys)
                {
                    double sum = 0;
                    invalidCharCnt = 0;
                    for (int row = 0; row < len; row++)
                    {
                        char c1 = src[row];
                        char c2 = src[row + j];
                        if (!syms.Contains(c1) || !syms.Contains(c2))   //if can not find at least one of the char in syms
                        {
                            invalidCharCnt++;  //since it is invalid, don't count the value
                            continue;
                        }
                        // This reads the full attrList, not effAttrList. The values are the same,
                        // because effAttrList holds the same inner dictionaries.
                        sum += attrList[attrName][c1] * attrList[attrName][c2];
                    }
                    if (cntRows - j - invalidCharCnt != 0)
                        r[r_p] = sum / (cntRows - j - invalidCharCnt);
                    r_p++;
                }
            }
            return r;
        }

        //DIP - pairwise frequency
        private double[] dip(string src)
        {
            double[] r = new double[syms.Length * syms.Length]; //the length of frequency table
            int len = src.Length;   //the length of sequence
            // The divisor starts at the number of adjacent pairs and drops by one for each pair
            // that has an unknown symbol.
            int newLen = len - 1;
            for (int i = 0; i < len - 1; i++)   //enumerate all of the 2-pairs
            {
                int k1 = Array.IndexOf(syms, src[i]);
                int k2 = Array.IndexOf(syms, src[i + 1]);
                if (k1 != -1 && k2 != -1)
                {
                    // Row-major index into a 20x20 table, so "AC" goes to k1*20+k2.
                    int r_k = k1 * 20 + k2;
                    r[r_k]++;   //simply increase the corresponding element in the table
                }
                else
                    newLen--;
            }
            for (int i = 0; i < r.Length; i++)  //average
                r[i] /= newLen;

            return r;
        }

        //Generate feature vector from given sequence.
        public vectorModel create(string src, int label)
        {
            return create(src, useAAC, useDIP, usePSE, pseType, useW, cntSegs, label);
        }

        //Generate feature vector with given method configurations
        public vectorModel create(string src, bool useAAC, bool useDIP, bool usePSE, pseaacType pseType, bool useW, int segments, int label)
        {
            //divide the source string into segments
            int seglen = src.Length / segments;
            List<string> segs = new List<string>();
            int i;
            for (i = 0; i < src.Length; i += seglen)
            {
                // Up to segments-1 pieces of seglen residues are cut; the last piece takes the
                // remainder. With length 10 and 3 segments, the pieces are 3, 3 and 4.
                if (segs.Count < segments - 1)  //if current segment does not reach limitation
                {
                    if (i + seglen < src.Length)    //it's not the last segment
                        segs.Add(src.Substring(i, seglen));
                    else    //it's the last one
                        segs.Add(src.Substring(i));
                }
                else   //if reach limitation then just absorb all the rest string into last one
                {
                    segs.Add(src.Substring(i));
                    break;
                }
            }

            //calculate features with each segment
            List<double[]> featurevecs = new List<double[]>();
            foreach (string seg in segs)
                featurevecs.Add(create(seg, useAAC, useDIP, usePSE, pseType, useW));
            
            //Join segments
            vectorModel vec = new vectorModel();
            for (i = 0; i < featurevecs.Count; i++)   //join the features of each segment
            {
                if (i == 0)
                    vec.f = featurevecs[0];
                else
                    vec.f = vec.f.Concat(featurevecs[i]).ToArray();
            }
            vec.l = label;

            return vec;
        }

        #region main pseaac calc
        //Generate feature vector with given method configurations
        //For single segment.
        public double[] create(string src, bool useAAC, bool useDIP, bool usePSE, pseaacType pseType, bool useW)
        {
            //pse-DIP-AAC
            //for each method, create a dimension
            List<double[]> dims = new List<double[]>();
            if (useAAC)
            {
                double[] d = aac(src);
                dims.Add(d);
            }

            if (useDIP)
            {
                double[] d = dip(src);
                dims.Add(d);
            }

            if (usePSE)
            {
                double[] d;
                if (pseType == pseaacType.Classic)
                    d = pseType1(src);
                else
                    d = pseType2(src);

                // Pseudo terms are scaled by w before the joint normalisation, so w sets their
                // share against AAC and DIP.
                if (useW)
                {
                    for (int i = 0; i < d.Length; i++)
                        d[i] *= w;
                }
                dims.Add(d);
            }

            //if weighted, calculate the sum of all vectors
            //then normalize all of the vectors
            if (useW)
            {
                double sum = 0;
                foreach (double[] d in dims)
                    sum += d.Sum();
                foreach (double[] d in dims)
                {
                    for (int i = 0; i < d.Length; i++)
                        d[i] /= sum;
                }
            }
            
            //connect all of the vectors
            int cntDim = dims.Count;
            if (cntDim == 0)
            {
                Console.Error.Write("No features generated. Stop." + Environment.NewLine);
                Console.Error.Write("Please specify at least one of the -aac, -dip or -pse options." + Environment.NewLine);
                Environment.Exit(1);
            }
            double[] r = dims[0];
            if (cntDim > 1)
            {
                for (int i = 1; i < cntDim; i++)
                    r = r.Concat(dims[i]).ToArray();
            }
            return r;
        }
        #endregion

        #region generatefromfasta
        //Convert fasta file into a dictionary contains <descLine, vectorModel>
        public Dictionary<string, vectorModel> convertFastaFile(FastaFile ff)
        {
            int curpos = 0;
            int maxpos = ff.data.Count;
            DateTime startTime = DateTime.Now;
            Console.Error.Write("Conversion started at: " + startTime.ToLongTimeString() + Environment.NewLine);
            Dictionary<string, vectorModel> model = new Dictionary<string, vectorModel>();
            vectorModel vec;
            foreach (string descline in ff.data.Keys)
                if (!ff.data[descline].deleted)
                {
                    vec = create(ff.data[descline].seq, ff.data[descline].label);
                    model.Add(descline, vec);
                    curpos++;
                    Console.Error.Write(curpos + "/" + maxpos + "\r");
                }
            Console.Error.Write(Environment.NewLine);

            DateTime endTime = DateTime.Now;
            Console.Error.Write("Conversion completed at: " + endTime.ToLongTimeString() + Environment.NewLine);
            Console.Error.Write("Total time: {0:F3} seconds" + Environment.NewLine, endTime.Subtract(startTime).TotalSeconds);
            return model;
        }
        #endregion

        #region param
        //Generate attribute select masks from file.
        public void selectAttrFromFile(string srcfile)
        {
            string[] attrNames = queryAttrNames();
            int[] masks = new int[attrNames.Length];
            int len = masks.Length;
            if (srcfile != null)
            {
                StreamReader sr = new StreamReader(srcfile);
                while (!sr.EndOfStream)
                {
                    // Names are compared case-insensitively after trimming. Each line selects at
                    // most one attribute.
                    string rawAttrLine = sr.ReadLine().Trim().ToLower();
                    for (int i = 0; i < len; i++)
                    {
                        if (rawAttrLine.Equals(attrNames[i].ToLower()) && masks[i] == 0)
                        {
                            masks[i] = 1;
                            break;
                        }
                    }
                }
                sr.Close();
                maskAttrs(masks);
            }
            else
            {
                if (pseType == pseaacType.Classic)
                {
                    // Without a selection file, the attribute names H1, H2 and M must exist.
                    // Array.IndexOf returns -1 for a missing name, and indexing with it throws.
                    masks[Array.IndexOf(attrNames, "H1")] = 1;
                    masks[Array.IndexOf(attrNames, "H2")] = 1;
                    masks[Array.IndexOf(attrNames, "M")] = 1;
                }
                else
                {
                    masks[Array.IndexOf(attrNames, "H1")] = 1;
                    masks[Array.IndexOf(attrNames, "H2")] = 1;
                }
                maskAttrs(masks);
            }

            // effAttrList keeps attribute file order, and that order fixes the layout of the
            // Amphiphilic output.
            for (int i = 0; i < len; i++)
                if (attrMasks[i] != 0)
                    effAttrList.Add(attrNames[i], attrList[attrNames[i]]);
        }
        #endregion

        //Export attribute model to given file.
        public void exportModel(Dictionary<string, vectorModel> dict, outfmtType outfmt, string outfilename)
        {
            StreamWriter sw;
            if (outfilename == null)
                sw = new StreamWriter(Console.OpenStandardOutput());
            else
                sw = new StreamWriter(outfilename);

            if (outfmt == outfmtType.LibSVM)
            {
                foreach (string descline in dict.Keys)
                    if (dict[descline].f != null)
                    {
                        sw.Write(dict[descline].l);
                        int col_count = dict[descline].f.Length;
                        for (int col = 0; col < col_count; col++)
                        {
                            // LibSVM is sparse: zero features are left out, and feature indices
                            // start at 1.
                            if (dict[descline].f[col] != 0)
                            {
                                sw.Write(" ");
                                sw.Write(col + 1);
                                sw.Write(":");
                                // Every output format writes values multiplied by 100 with three
                                // decimals.
                                sw.Write((dict[descline].f[col] * 100).ToString("F3", CultureInfo.InvariantCulture));
                            }
                        }
                        sw.Write(" # ");
                        sw.Write(descline);
                        sw.Write(Environment.NewLine);
                    }
            }
            else if (outfmt == outfmtType.ExcelCSV)
            {
                foreach (string descline in dict.Keys)
                    if (dict[descline].f != null)
                    {
                        sw.Write(descline);
                        sw.Write(",");
                        sw.Write(dict[descline].l);
                        int col_count = dict[descline].f.Length;
                        for (int col = 0; col < col_count; col++)
                        {
                            sw.Write(",");
                            sw.Write((dict[descline].f[col] * 100).ToString("F3", CultureInfo.InvariantCulture));
                        }
                        sw.Write(Environment.NewLine);
                    }
            }
            else if (outfmt == outfmtType.Table)
            {
                foreach (string descline in dict.Keys)
                    if (dict[descline].f != null)
                    {
                        sw.Write(descline);
                        sw.Write("\t");
                        sw.Write(dict[descline].l);
                        int col_count = dict[descline].f.Length;
                        for (int col = 0; col < col_count; col++)
                        {
                            sw.Write("\t");
                            sw.Write((dict[descline].f[col] * 100).ToString("F3", CultureInfo.InvariantCulture));
                        }
                        sw.Write(Environment.NewLine);
                    }
            }
            sw.Close();
        }

        //Load parameters.
        public void loadParameteres(parameters p)
        {
            // Attributes must be loaded before selectAttrFromFile, which reads their names and the
            // pseudo type set just above.
            attrList = loadAttr();
            cntSegs = p.cntsegs;
            useAAC = p.aac;
            useDIP = p.dip;
            usePSE = p.pse;
            pseType = p.psetype;
            lambda = p.l;
            w = p.w;
            useW = p.useW;
            selectAttrFromFile(p.AttributeSelectionFile);
        }
    }
}
