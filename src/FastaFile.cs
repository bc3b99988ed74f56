/*
 * Loads FASTA records from a file or standard input into a dictionary keyed by sequence id.
 * Callers can then add per-sequence attributes, soft-delete records through filters and write the
 * records back as FASTA. Filters never remove dictionary entries: each one sets an item's deleted
 * flag, appends a reason, and skips items already deleted, so only the first reason is kept.
 * addAttributeFromFile has to run before filterAttributeRegExp, because an item without the
 * attribute is deleted. A malformed header or a repeated id ends the process with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace pseaac
{
    /// <summary>
    /// One FASTA record: an id, an uppercased residue string, a soft-delete flag with its reasons,
    /// an integer label and string attributes.
    /// </summary>
    public class FastaItem
    {
        public string id;
        /// <summary>
        /// Filled only by FastaFile.addAttributeFromFile; a name already present is never
        /// overwritten.
        /// </summary>
        public Dictionary<string, string> attribute;
        public string seq;
        public bool deleted;
        /// <summary>
        /// Collects one newline-terminated reason per filter that deleted this item; reportDeletion
        /// prints it unchanged.
        /// </summary>
        public string removeNotes;

        /// <summary>
        /// Defaults to 0; autoparse takes it from the header's second field, and loadLabelMapping
        /// can replace it later.
        /// </summary>
        public int label;

        /// <summary>
        /// With autoparse false, the id is the whole header with every '&gt;' removed and the ends
        /// trimmed, and the label stays 0. With autoparse true, a header that fails to parse stops
        /// the process.
        /// </summary>
        public FastaItem(string descLine, string sequence, bool autoparse)
        {
            label = 0;
            // Every later comparison against seq, such as filterInvalidSymbol, sees only uppercase
            // letters.
            seq = sequence.ToUpper();
            deleted = false;
            removeNotes = "";
            attribute = new Dictionary<string, string>();
            if (!autoparse)
                id = descLine.Replace(">", "").Trim();
            else
            {
                if (!autoParseDescLine(descLine))
                {
                    Console.Error.Write("Error parsing annotation line: " + descLine
                        + " Check file format." + Environment.NewLine);
                    Environment.Exit(1);
                }
            }
        }
        
        /// <summary>
        /// Splits the header on '|': the first field is the id and the second must be an integer
        /// label, and later fields are ignored. For example, '&gt;P1|1' gives id P1 with label 1,
        /// '&gt;P1' gives label 0, and '&gt;P1|x' fails.
        /// </summary>
        private bool autoParseDescLine(string descLine)
        {
            if (!descLine.StartsWith(">"))
                return false;

            // Every '>' is removed, not only the leading one, and only the line's ends are
            // trimmed, so spaces beside a '|' stay in the id.
            string[] temp = descLine.Replace(">", "").Trim().Split("|".ToCharArray());

            //no label specified, use 0 as default.
            if (temp.Length < 2)
            {
                // A header that is only '>' leaves an empty first field and is rejected.
                if (temp[0].Length > 0)
                {
                    this.id = temp[0];
                    this.label = 0;
                    return true;
                }
                else
                    return false;
            }

            this.id = temp[0];
            // On failure TryParse leaves label at 0, but the false result still aborts
            // construction.
            if (!int.TryParse(temp[1], out this.label))
                return false;
            return true;
        }

        /// <summary>
        /// Writes '&gt;' and the id, then the sequence in lines of at most maxLengthForSingleLine
        /// characters, each ending in '\n'; 0 means no wrapping. For length 25 and width 10 the
        /// lines hold 10, 10 and 5 residues.
        /// </summary>
        public void formatItem(int maxLengthForSingleLine, TextWriter o)
        {
            if (maxLengthForSingleLine == 0)
            {
                o.Write(">");
                o.Write(id);
                o.Write("\n");
                o.Write(seq);
                o.Write("\n");
                return;
            }

            o.Write(">");
            o.Write(id);
            o.Write("\n");
            int seqlen = seq.Length;
            for (int j = 0; j < seqlen; j += maxLengthForSingleLine)
            {
                // The last chunk takes the remainder; for length 20 and width 10 that is exactly
                // the second half.
                if (j + maxLengthForSingleLine < seqlen)
                {
                    o.Write(seq.Substring(j, maxLengthForSingleLine));
                    o.Write("\n");
                }
                else
                {
                    o.Write(seq.Substring(j));
                    o.Write("\n");
                }
            }
        }
    }

    public class FastaFile
    {
        /// <summary>
        /// Keyed by id; export order follows this dictionary's enumeration.
        /// </summary>
        public Dictionary<string, FastaItem> data;
        public string filename;

        //if no file is specified, will use standard input.
        public FastaFile(string srcFilename, bool autoParse)
        {
            filename = srcFilename;
            data = new Dictionary<string, FastaItem>();
            StreamReader sr;
            // A null name reads standard input until end of stream.
            if (srcFilename == null)
                sr = new StreamReader(Console.OpenStandardInput());
            else
                sr = new StreamReader(srcFilename);
            // lastDesc holds the header being collected and lastRes its joined sequence lines; a
            // record is stored only when the next header or the end of input arrives.
            string lastDesc = "";
            string lastRes = "";
            while (!sr.EndOfStream)
            {
                string sLine = sr.ReadLine();
                if (sLine.StartsWith(">"))
                {
                    // Nothing is stored before the first header, so lines above it are dropped; a
                    // record whose header is a bare '>' is dropped too.
                    if (lastDesc.Length > 1)
                    {
                        FastaItem fi = new FastaItem(lastDesc, lastRes, autoParse);
                        if (!data.Keys.Contains(fi.id))
                            data.Add(fi.id, fi);
                        else
                        {
                            Console.Error.Write("Duplicate sequence id: "
                                + fi.id + " in fasta file: " + filename + Environment.NewLine);
                            Environment.Exit(1);
                        }
                    }
                    lastDesc = sLine;
                    lastRes = "";
                }
                else
                {
                    // Each line is trimmed at its ends and appended, so wrapped input joins into
                    // one string while inner spaces remain.
                    lastRes += sLine.Trim();
                }
            }
            // Stores the last record, which no following header would flush; the same duplicate
            // rule applies.
            if (lastDesc.Length > 1)
            {
                FastaItem fi = new FastaItem(lastDesc, lastRes, autoParse);
                if (!data.Keys.Contains(fi.id))
                    data.Add(fi.id, fi);
                else
                {
                    Console.Error.Write("Duplicate sequence id: "
                        + fi.id + " in fasta file: " + filename + Environment.NewLine);
                    Environment.Exit(1);
                }
            }
            
            sr.Close();
        }

        //filter step msut be done after loading file, or sequences will be overwritten!
        public void exportFiltered(int maxLength, TextWriter o)
        {
            // Writes only items no filter has deleted, in the same format as exportAll.
            foreach (string desc in this.data.Keys)
            {
                if (!this.data[desc].deleted)
                {
                    this.data[desc].formatItem(maxLength, o);
                }
            }
        }

        /// <summary>
        /// Writes each deleted id, a tab and its removeNotes; no newline is added here, so line
        /// breaks come from the '\n' every filter appends.
        /// </summary>
        public void reportDeletion(TextWriter o)
        {
            foreach (string desc in this.data.Keys)
            {
                if (this.data[desc].deleted)
                {
                    o.Write(desc);
                    o.Write("\t");
                    o.Write(this.data[desc].removeNotes);
                }
            }
        }

        public void exportAll(int maxLength, TextWriter o)
        {
            // Includes deleted items.
            foreach (string desc in this.data.Keys)
                this.data[desc].formatItem(maxLength, o);
        }

        /// <summary>
        /// Reads a tab-separated table whose first line names the columns and whose first column is
        /// a sequence id. Header 'id\tfamily' with row 'P1\tkinase' sets P1's family to kinase.
        /// Rows whose cell count differs from the header's, or that name an unknown id, are
        /// skipped.
        /// </summary>
        public void addAttributeFromFile(string srcAttrTable)
        {
            StreamReader sr = new StreamReader(srcAttrTable);
            string firstline = sr.ReadLine();
            string[] factors = firstline.Split("\t".ToCharArray());
            int fLen = factors.Length;
            while (!sr.EndOfStream)
            {
                string sLine = sr.ReadLine();
                string[] tokens = sLine.Split("\t".ToCharArray());
                if (fLen == tokens.Length)
                {
                    //make sure specified original sequence exists in collection
                    if (data.Keys.Contains(tokens[0]))
                    {
                        // Starting at 1 keeps the id column out of the attributes; an existing
                        // attribute keeps its first value.
                        for (int i = 1; i < tokens.Length; i++)
                            if (!data[tokens[0]].attribute.ContainsKey(factors[i]))
                                data[tokens[0]].attribute.Add(factors[i], tokens[i]);   //add attribute by order
                    }
                }
            }
            sr.Close();
        }

        /// <summary>
        /// Regex.IsMatch succeeds on a match anywhere in the value, so regExp needs anchors to test
        /// the whole value.
        /// </summary>
        public void filterAttributeRegExp(string attrName, string regExp)
        {
            foreach (string seq in data.Keys)
            {
                // An item that lacks the attribute does not match.
                if (!data[seq].deleted && (!data[seq].attribute.TryGetValue(attrName, out string val) || !Regex.IsMatch(val, regExp)))
                {
                    data[seq].deleted = true;
                    data[seq].removeNotes += "Attribute: " + attrName
                        + " does not match " + regExp + "\n";
                }
            }
        }

        /// <summary>
        /// A sequence of exactly minLength residues stays, and 0 deletes nothing.
        /// </summary>
        public void filterLengthRestriction(int minLength)
        {
            foreach (string seq in data.Keys)
            {
                string val = data[seq].seq;
                if (!data[seq].deleted && val.Length < minLength)
                {
                    data[seq].deleted = true;
                    data[seq].removeNotes += "Length < " + minLength + " residues.\n";
                }
            }
        }

        public void filterInvalidSymbol(string invSymbols)
        {
            // Matching is exact per character against the uppercased sequence, so lowercase
            // letters in invSymbols never match.
            char[] invcs = invSymbols.ToCharArray();
            //filter all sequences contains at least one invalid symbol
            foreach (string seq in data.Keys)
            {
                if (!data[seq].deleted) //if this sequence has not been deleted by previous operations
                {
                    string val = data[seq].seq;
                    int val_len = val.Length;
                    int invcs_len = invcs.Length;
                    bool invalidSeq = false;
                    for (int val_i = 0; val_i < val_len; val_i++)
                    {
                        for (int invcs_i = 0; invcs_i < invcs_len; invcs_i++)
                        {
                            if (val[val_i] == invcs[invcs_i])
                            {
                                invalidSeq = true;
                                break;
                            }
                        }
                        if (invalidSeq)
                            break;
                    }
                    // Assigning invalidSeq directly cannot undo another filter's deletion, since
                    // only non-deleted items get here.
                    data[seq].deleted = invalidSeq;
                    if (invalidSeq)
                        data[seq].removeNotes += "Invalid Symbols\n";
                }
            }
        }

        /// <summary>
        /// Reads 'id\tlabel' lines and overwrites the matching item's label, including one taken
        /// from the header. Unknown ids are ignored, and a later line for the same id wins.
        /// int.Parse throws on a non-integer label.
        /// </summary>
        public void loadLabelMapping(string mappingFile)
        {
            StreamReader sr = new StreamReader(mappingFile);
            while (!sr.EndOfStream)
            {
                string[] toks = sr.ReadLine().Trim().Split("\t".ToCharArray());
                if (data.ContainsKey(toks[0]))
                    data[toks[0]].label = int.Parse(toks[1]);
            }
            sr.Close();
        }
    }
}
