/*
 * Converts between a DataTable and a line-per-row text file in UTF-8. dt2txt overwrites the file
 * with a tab-joined header of column names followed by one tab-joined line per row, and returns
 * false instead of throwing. txt2dt skips the first n lines and normalises whitespace in each
 * later line. It then splits the line on spaces and appends it to the caller's table, returning
 * that same table.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Meter3349
{
    public static class TxtHelper
    {
        /// <summary>
        /// 导出信息至Text文件
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        public static bool dt2txt(DataTable dt, string strFilePath)
        {
            try
            {
                // One buffer is reused: it first holds the column names, then is reset for each
                // row.
                string strLine = "";
                // 定义写入器
                using (StreamWriter xw = new StreamWriter(strFilePath, false, Encoding.UTF8))
                {
                    //写入列名
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        if (i > 0)
                        {
                            strLine += "\t";
                        }
                        strLine += dt.Columns[i].ToString();
                    }
                    xw.WriteLine(strLine);
                    //写入内容
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        strLine = "";
                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            if (i > 0)
                            {
                                strLine += "\t";
                            }
                            strLine += dt.Rows[j][i].ToString();
                        }
                        xw.WriteLine(strLine);
                    }
                    xw.Close();
                }
                return true;
            }
            catch
            {
                // Any failure, such as a missing folder or a locked file, is reported only as
                // false.
                return false;
            }
        }

        public static DataTable txt2dt(string filePath,int n,DataTable dt)
        {
            // 定义读取器
            using (StreamReader sr = new StreamReader(filePath, Encoding.UTF8, false))
            {
                // 读取每一行直到没有数据
                int intTemp= 0;
                sr.Peek();
                while (sr.Peek() > 0)
                {
                    intTemp++;
                    string tempString = sr.ReadLine();
                    //添加数据
                    if (intTemp >= n+1)
                    {
                        // A whitespace run between two word characters becomes one space, so tabs
                        // from dt2txt also separate fields. A line of 1, a tab and 2.5 splits into
                        // 1 and 2.5.
                        tempString = Regex.Replace(tempString, @"\b\s+\b", " ");
                        var parts = tempString.Split(new char[] { ' ' });
                        DataRow tempRow = dt.NewRow();
                        tempRow.ItemArray = parts;
                        dt.Rows.Add(tempRow);                    
                    }
                }
            }
            return dt;
        }
    }
}
