/*
 * Translates a Lua mod-parser script into Chinese using an English-to-Chinese lookup table, and
 * injects extra entries into some of its tables. Main first loads the optional list files and an
 * optional save path, then parses 英汉对照.json, one JSON object per line, into a dictionary. Each
 * script line with a [" ... "] key is rewritten with the translation, or copied unchanged when no
 * translation exists. Lines that open a known local table get the matching list injected after
 * them. Keys without a translation are collected, sorted by length and written to 未处理.json so they
 * can be filled in and added to the lookup file.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace POBModParserCN
{
    /// <summary>
    /// Orders strings by length, shortest first; subtracting two non-negative lengths cannot
    /// overflow. Strings of equal length compare as equal, so their relative order after List.Sort
    /// is not guaranteed.
    /// </summary>
    class CComparer: IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return x.Length - y.Length;
        }
    }
    /// <summary>
    /// One lookup entry; Json.NET fills these public fields from the JSON properties named en and
    /// cn, the same shape Main writes for untranslated keys.
    /// </summary>
    class EnCnBean
    {
        public string en;
        public string cn;
    }
    class Program
    {
        /// <summary>
        /// Lines from ModNameList.txt, copied verbatim into the Lua table opened by "local
        /// modNameList = {"; the list stays empty when the file is absent. The five lists below
        /// follow the same pattern for their own file and table.
        /// </summary>
        static List<string> gModNameList = new List<string>();
        static List<string> gFormList = new List<string>();
        static List<string> gModFlagList = new List<string>();
        static List<string> gPreFlagList = new List<string>();
        static List<string> gModTagList = new List<string>();
        static List<string> gSpecialModList = new List<string>();
        /// <summary>
        /// Prefix for the translated script's path; it is joined to the file name with no separator
        /// added, so a directory prefix must end with its own separator.
        /// </summary>
        static string spSavePath = "";
        /// <summary>
        /// The list files and save path must be loaded before the script is processed, because the
        /// injection branches read them while lines are written.
        /// </summary>
        static void Main(string[] args)
        {
            if (File.Exists("ModNameList.txt"))
            {
                gModNameList = ReadFile("ModNameList.txt");
            }
            if (File.Exists("FormList.txt"))
            {
                gFormList = ReadFile("FormList.txt");
            }
            if (File.Exists("ModFlagList.txt"))
            {
                gModFlagList = ReadFile("ModFlagList.txt");
            }
            if (File.Exists("PreFlagList.txt"))
            {
                gPreFlagList = ReadFile("PreFlagList.txt");
            }
            if (File.Exists("ModTagList.txt"))
            {
                gModTagList = ReadFile("ModTagList.txt");
            }
            if (File.Exists("SpecialModList.txt"))
            {
                gSpecialModList = ReadFile("SpecialModList.txt");
            }
            if (File.Exists("特别保存路径.txt"))
            {
                spSavePath = ReadFileFirstLine("特别保存路径.txt");
            }
            Console.WriteLine("【星河旅人】");
            // 未处理.json is created or truncated at startup and closed at the end on both paths, so
            // it is left empty when the lookup file is missing.
            FileStream fileStream = new FileStream("未处理.json", FileMode.Create);
            StreamWriter sw = new StreamWriter(fileStream, Encoding.UTF8);
            List<string> listNoHandle = new List<string>();
            string filename_ecdy = "英汉对照.json";
            if (File.Exists(filename_ecdy))
            {
                List<string> ecdy = ReadFile(filename_ecdy);
                Dictionary<string, string> map_ycdy = new Dictionary<string, string>();
                foreach (string s in ecdy)
                {
                    if (s.Trim().Length > 0)
                    {
                        try
                        {
                            // A line that fails to parse is skipped by the empty catch below. So
                            // is an object without an en value, since a null dictionary key makes
                            // ContainsKey throw.
                            EnCnBean ecBean = JsonConvert.DeserializeObject<EnCnBean>(s);
                            if (ecBean!=null)
                            {
                                //重复的词，将被后者覆盖
                                if (!map_ycdy.ContainsKey(ecBean.en))
                                {
                                    map_ycdy.Add(ecBean.en, ecBean.cn);
                                }
                                else
                                {
                                    map_ycdy[ecBean.en] = ecBean.cn;
                                    Console.WriteLine(">> 加载时发现重复："+ecBean.en);
                                }
                            }
                        }
                        catch {
                            
                        }
                    }
                }
                Console.WriteLine("【加载汉化对照数量】：" + map_ycdy.Count);
                Console.Write("输入需要处理的lua文件（回车默认：ModParser-3_0.lua）：");
                string filename = Console.ReadLine();
                if (filename.Trim().Length==0)
                {
                    filename = "ModParser-3_0.lua";
                }
                // With no save path and the default input, the output is 处理_ModParser-3_0.lua in
                // the working directory. The output file is created even when the input file turns
                // out not to exist.
                FileStream fs_parser = new FileStream(spSavePath.Length > 0 ? spSavePath+filename : "处理_"+filename, FileMode.Create);
                StreamWriter sw_parser = new StreamWriter(fs_parser, Encoding.UTF8);
                if (File.Exists(filename))
                {
                    List<string> parserLines = ReadFile(filename);
                    foreach (string line in parserLines)
                    {
                        // Only a line holding [" with a "] after it is a candidate for translation;
                        // every other line is copied unchanged and checked for a table opener.
                        if (line.Contains("[\"") && line.IndexOf("\"]", line.IndexOf("[\"") + "[\"".Length) >= 0)
                        {
                            // before ends just after the opening [". For the line ["adds #
                            // damage"] = {, before is [", key is adds # damage and after is "] =
                            // {.
                            string before = line.Substring(0, line.IndexOf("[\"") + "[\"".Length);
                            // The key is the text between the first [" and the first "] after it.
                            int keyEnd = line.IndexOf("\"]", line.IndexOf("[\"") + "[\"".Length);
                            string key = line.Substring(line.IndexOf("[\"") + "[\"".Length, keyEnd - line.IndexOf("[\"") - "[\"".Length);
                            // after runs from the closing "] to the end of the line, so anything
                            // following the key is carried over unchanged.
                            string after = line.Substring(keyEnd, (line.Length - keyEnd));
                            if (map_ycdy.ContainsKey(key))
                            {
                                // Translated lines keep their structure, and the original English
                                // key is appended as a trailing Lua comment after 备注.
                                sw_parser.Write(before+ map_ycdy[key]+after + " --备注："+ key + "\n");
                                Console.WriteLine("【" + key + "】对应【" + map_ycdy[key] + "】");
                            }
                            else
                            {
                                // An untranslated key keeps the line as it was; only a
                                // non-blank key is reported in 未处理.json.
                                sw_parser.Write(before + key + after + "\n");
                                if (key.Trim().Length > 0)
                                {
                                    // The key is written as a JSON string, so the entry loads
                                    // back as the same key when added to the lookup file.
                                    listNoHandle.Add("{ \"en\":"+JsonConvert.ToString(key)+",\"cn\":\"\"}");
                                }
                                
                            }
                        }else
                        {
                            // Only lines without a bracketed key reach here, so a table opener is
                            // recognised only on a line that holds no [" key.
                            sw_parser.Write(line + "\n");
                            // Injected blocks are wrapped in these marker comments and use CRLF,
                            // while copied script lines end with "\n".
                            string commentBegin = "	--【中文化程序额外添加开始】\r\n";
                            string commentEnd = "	--【中文化程序额外添加结束】\r\n";
                            // Items are written right after the opening line, so they become the
                            // first entries of that table. Blank items are dropped, and nothing is
                            // written, not even the markers, when the list is empty.
                            if (line.Contains("local formList = {"))
                            {
                                if (gFormList.Count>0)
                                {
                                    sw_parser.Write(commentBegin);
                                    foreach (string item in gFormList)
                                    {
                                        if (item.Trim().Length > 0)
                                        {
                                            sw_parser.Write("	"+item + "\r\n");
                                        }
                                    }
                                    sw_parser.Write(commentEnd);
                                }
                            }else if(line.Contains("local modNameList = {")){
                                if (gModNameList.Count>0)
                                {
                                    sw_parser.Write(commentBegin);
                                    foreach (string item in gModNameList)
                                    {
                                        if (item.Trim().Length>0)
                                        {
                                            sw_parser.Write("	" + item + "\r\n");
                                        }
                                        
                                    }
                                    sw_parser.Write(commentEnd);
                                }
                                
                            }else if(line.Contains("local modFlagList = {")){
                                if (gModFlagList.Count>0)
                                {
                                    sw_parser.Write(commentBegin);
                                    foreach (string item in gModFlagList)
                                    {
                                        if (item.Trim().Length>0)
                                        {
                                            sw_parser.Write("	" + item + "\r\n");
                                        }
                                        
                                    }
                                    sw_parser.Write(commentEnd);
                                }
                                
                            }else if(line.Contains("local preFlagList = {")){
                                if (gPreFlagList.Count>0)
                                {
                                    sw_parser.Write(commentBegin);
                                    foreach (string item in gPreFlagList)
                                    {
                                        if (item.Trim().Length>0)
                                        {
                                            sw_parser.Write("	" + item + "\r\n");
                                        }
                                        
                                    }
                                    sw_parser.Write(commentEnd);
                                }
                                
                            }
                            else if(line.Contains("local modTagList = {")){
                                if (gModTagList.Count>0)
                                {
                                    sw_parser.Write(commentBegin);
                                    foreach (string item in gModTagList)
                                    {
                                        if (item.Trim().Length>0)
                                        {
                                            sw_parser.Write("	" + item + "\r\n");
                                        }
                                        
                                    }
                                    sw_parser.Write(commentEnd);
                                }
                                
                            }else if(line.Contains("local specialModList = {") && gSpecialModList.Count > 0)
                            {
                                sw_parser.Write(commentBegin);
                                foreach (string item in gSpecialModList)
                                {
                                    if (item.Trim().Length>0)
                                    {
                                        sw_parser.Write("	" + item + "\r\n");
                                    }
                                    
                                }
                                sw_parser.Write(commentEnd);

                            }
                        }
                    }
                }
                else
                {
                    Console.WriteLine("未能加载文件："+ filename);
                }
                // Every entry shares the same wrapper text, so sorting entries by length orders
                // them by the length of the escaped key.
                listNoHandle.Sort(new CComparer());
                foreach (string item in listNoHandle)
                {
                    if (item.Trim().Length>0)
                    {
                        // Entries end with CRLF; ReadFile strips that when the file is loaded
                        // back.
                        sw.Write(item + "\r\n");
                    }
                }
                // The translated script is flushed and closed only on this path, which is the only
                // path that opens it.
                sw_parser.Flush();
                sw_parser.Close();
                fs_parser.Close();
            }
            else
            {
                Console.WriteLine("未能加载文件：" + filename_ecdy);
            }
            sw.Flush();
            sw.Close();
            fileStream.Close();
            Console.WriteLine("【done！】");
            Console.WriteLine("【回车退出】");
            Console.ReadKey();
        }
        /// <summary>
        /// Reads every line as UTF-8 with line endings removed.
        /// </summary>
        public static List<string> ReadFile(string filename)
        {
            List<string> li = new List<string>();
            using StreamReader sr = new StreamReader(filename, Encoding.UTF8);
            string str;
            while ((str = sr.ReadLine()) != null)
            {
                li.Add(str);
            }
            return li;
        }
        /// <summary>
        /// Returns the first line without its line ending, or an empty string for an empty file;
        /// the loop never gets past its first line.
        /// </summary>
        public static string ReadFileFirstLine(string filename)
        {
            using StreamReader sr = new StreamReader(filename, Encoding.UTF8);
            string str;
            while ((str = sr.ReadLine()) != null)
            {
                return str;
            }
            return "";
        }
    }
}
