/*
 * Turns delimited text into a DataTable named StringLocalization. The first non-empty line
 * supplies the string column names, and each later non-empty line becomes a row. Both methods
 * split on the given separator and keep empty fields. One takes the text itself and strips every
 * double quote; the other reads a file in the system default encoding and keeps quotes. A line
 * that throws is skipped and its message added to errors, so callers get a partial table plus
 * messages instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;

namespace ZenreVik.Helpers
{
    class Csv
    {
        internal static System.Data.DataTable DataSetGet(string contextString, string separatorChar, out List<string> errors)
        {
            errors = new List<string>();
            DataTable result = new DataTable("StringLocalization");
            
            using(StringReader strRdr = new StringReader(contextString))
            {
                String line;
                // Counts non-empty lines handled so far, and 0 marks the header. An empty line
                // leaves it unchanged because continue jumps past the increment at the end of the
                // loop.
                int intLine = 0;

                while (strRdr.Peek() >= 0)
	            {
                    line = ""; string[] strArr = null; DataRow dr;

	                try
                    {
                        line = strRdr.ReadLine();
                        if (String.IsNullOrEmpty(line)) {  continue; }

                        strArr = line.Split(new String[] { separatorChar }, StringSplitOptions.None);
                        dr = result.NewRow();

                        for (int inti = 0; inti < strArr.Length; inti++)
                        {
                            // Example: with separator ";" the line "id";"text" yields the fields
                            // id and text. Every quote is removed, including quotes inside a
                            // field.
                            String tmp = strArr[inti].Replace("\"", "");
                            if (intLine == 0) {
                                // A repeated header name makes Add throw, which ends the header
                                // line there; columns added before it stay.
                                result.Columns.Add(tmp, typeof(System.String));
                            }
                            else
                            {
                                // A data line with more fields than header columns throws here, so
                                // that row is dropped and its message recorded. A line with fewer
                                // fields leaves the remaining columns DBNull.
                                dr[result.Columns[inti]] = tmp;
                            }

                        }

                        if (intLine != 0) {  result.Rows.Add(dr);}
                    }
                    catch (Exception ex)
                    {
                        errors.Add(ex.Message);
                    }
                    
                    intLine++;
                }
            }
           
            return result;
        }
        internal static System.Data.DataTable DataSetGetFromFile(string filename, string separatorChar, out List<string> errors)
        {
            errors = new List<string>();
            DataTable result = new DataTable("StringLocalization");

            // Opening the file happens outside the try, so a missing or unreadable file throws to
            // the caller instead of landing in errors.
            using (StreamReader sr = new StreamReader(filename, Encoding.Default))
            {
                String line;
                int intLine = 0;

                while (sr.Peek() >= 0)
                {
                    line = ""; string[] strArr = null; DataRow dr;

                    try
                    {
                        line = sr.ReadLine();
                        if (String.IsNullOrEmpty(line)) { continue; }

                        strArr = line.Split(new String[] { separatorChar}, StringSplitOptions.None);
                        dr = result.NewRow();

                        for (int inti = 0; inti < strArr.Length; inti++)
                        {
                            // Fields are taken as they are, so quotes stay part of column names
                            // and values.
                            String tmp = strArr[inti];
                            if (intLine == 0)
                            {
                                result.Columns.Add(tmp, typeof(System.String));
                            }
                            else
                            {
                                dr[result.Columns[inti]] = tmp;
                            }

                        }

                        if (intLine != 0) { result.Rows.Add(dr); }
                    }
                    catch (Exception ex)
                    {
                        errors.Add(ex.Message);
                    }

                    intLine++;
                }
            }

            return result;
        }        
    }
}
