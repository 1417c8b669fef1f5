/*
 * Runs the built console program end to end in fresh temporary folders and checks what it prints
 * and the files it writes. Run seeds a folder with input files and passes it to RunIn, which
 * starts the program there, feeds one typed line and returns standard output. Lines reads a result
 * file back so it can be compared line by line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace POBModParserCN.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Tab-indented markers that the expected output places around the lines copied from a
        /// side-list file, just after that table's opening line.
        /// </summary>
        const string Begin = "\t--【中文化程序额外添加开始】";
        const string End = "\t--【中文化程序额外添加结束】";

        /// <summary>
        /// Starts the built program in a new temporary folder holding the given files, types the
        /// input, closes standard input and returns the folder and what was printed.
        /// </summary>
        static (string Dir, string Output) Run(string input, params (string Name, string Text)[] files)
        {
            string dir = Path.Combine(Path.GetTempPath(), "pobcn-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (var (name, text) in files)
            {
                File.WriteAllText(Path.Combine(dir, name), text);
            }
            return (dir, RunIn(dir, input));
        }

        static string RunIn(string dir, string input)
        {
            // The working folder is set to dir so the program finds its inputs and writes its
            // outputs there by relative name.
            var start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "POBModParserCN.dll"));
            using var process = Process.Start(start)!;
            // Standard error is drained at the same time so the child cannot stall on a full error
            // pipe while the test waits for standard output to end.
            var error = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            error.Wait();
            // Console.ReadKey throws under piped input once every file is written, so the exit
            // code is not checked.
            Assert.Contains("【done！】", output);
            return output;
        }

        static string[] Lines(string dir, string name) => File.ReadAllLines(Path.Combine(dir, name));

        [Fact]
        public void TranslatesKnownKeysAndKeepsOtherLines()
        {
            // Typing "\n" takes the default file name, so the output is 处理_ModParser-3_0.lua. The
            // later strength entry replaces the earlier one and is reported as a duplicate, and
            // "not json" is not counted, so the count is 2. The key "" is neither translated nor
            // reported.
            var (dir, output) = Run("\n",
                ("英汉对照.json", "{\"en\":\"strength\",\"cn\":\"力\"}\n{\"en\":\"life\",\"cn\":\"生命\"}\n"
                    + "{\"en\":\"strength\",\"cn\":\"力量\"}\nnot json\n"),
                ("ModParser-3_0.lua", "local modNameList = {\n\t[\"strength\"] = \"Str\",\n\t[\"mana\"] = \"Mana\",\n"
                    + "\t[\"\"] = 2,\n}\n"));
            Assert.Contains(">> 加载时发现重复：strength", output);
            Assert.Contains("【加载汉化对照数量】：2", output);
            Assert.Equal(new[]
            {
                "local modNameList = {",
                "\t[\"力量\"] = \"Str\", --备注：strength",
                "\t[\"mana\"] = \"Mana\",",
                "\t[\"\"] = 2,",
                "}",
            }, Lines(dir, "处理_ModParser-3_0.lua"));
            Assert.Equal(new[] { "{ \"en\":\"mana\",\"cn\":\"\"}" }, Lines(dir, "未处理.json"));
        }

        [Fact]
        public void InsertsEachSideListAfterItsTableOpener()
        {
            string[] tables = { "formList", "modNameList", "modFlagList", "preFlagList", "modTagList", "specialModList" };
            // Each file is named after its table with the first letter upper-cased, for example
            // ModNameList.txt, and holds one entry naming that table.
            var files = tables.Select(t => (char.ToUpper(t[0]) + t.Substring(1) + ".txt", $"[\"{t}\"] = 1,\n")).ToList();
            // The blank line here is expected to be dropped, and each copied line gains a leading
            // tab.
            files[2] = ("ModFlagList.txt", "[\"a\"] = 1,\n\n[\"b\"] = 2,\n");
            files.Add(("英汉对照.json", ""));
            files.Add(("ModParser-3_0.lua", string.Concat(tables.Select(t => $"local {t} = {{\n}}\n"))));
            var (dir, _) = Run("\n", files.ToArray());
            var expected = tables.SelectMany(t => t == "modFlagList"
                ? new[] { $"local {t} = {{", Begin, "\t[\"a\"] = 1,", "\t[\"b\"] = 2,", End, "}" }
                : new[] { $"local {t} = {{", Begin, $"\t[\"{t}\"] = 1,", End, "}" });
            Assert.Equal(expected, Lines(dir, "处理_ModParser-3_0.lua"));
        }

        [Fact]
        public void ReportsUntranslatedKeysShortestFirstInLookupFormat()
        {
            // The key a\"b keeps its backslash and is four characters long, so ordering by length
            // puts it third: k (1), mid (3), a\"b (4), long key (8). The report JSON-escapes it as
            // a\\\"b.
            string lua = "\t[\"long key\"] = 1,\n\t[\"a\\\"b\"] = 3,\n\t[\"k\"] = 2,\n\t[\"mid\"] = 4,\n";
            var (dir, _) = Run("\n", ("英汉对照.json", ""), ("ModParser-3_0.lua", lua));
            string[] report = Lines(dir, "未处理.json");
            Assert.Equal(new[]
            {
                "{ \"en\":\"k\",\"cn\":\"\"}",
                "{ \"en\":\"mid\",\"cn\":\"\"}",
                "{ \"en\":\"a\\\\\\\"b\",\"cn\":\"\"}",
                "{ \"en\":\"long key\",\"cn\":\"\"}",
            }, report);

            // The report line, filled in and given back as the lookup file, translates its key.
            File.WriteAllText(Path.Combine(dir, "英汉对照.json"), report[2].Replace("\"cn\":\"\"", "\"cn\":\"引号\""));
            RunIn(dir, "\n");
            Assert.Contains("\t[\"引号\"] = 3, --备注：a\\\"b", Lines(dir, "处理_ModParser-3_0.lua"));
        }

        [Fact]
        public void WritesToTheSavedPathUnderTheTypedName()
        {
            string outDir = Path.Combine(Path.GetTempPath(), "pobcn-out-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(outDir);
            // The saved path ends with a separator, and the typed name is joined to it without the
            // 处理_ prefix, giving outDir/mine.lua.
            var (dir, _) = Run("mine.lua\n",
                ("特别保存路径.txt", outDir + Path.DirectorySeparatorChar + "\n"),
                ("英汉对照.json", "{\"en\":\"life\",\"cn\":\"生命\"}\n"),
                ("mine.lua", "\t[\"life\"] = 1,\n"));
            Assert.Equal(new[] { "\t[\"生命\"] = 1, --备注：life" }, Lines(outDir, "mine.lua"));
            Assert.False(File.Exists(Path.Combine(dir, "处理_mine.lua")));
        }

        [Fact]
        public void ReportsMissingLookupAndLuaFiles()
        {
            // Without the lookup file the program still finishes and writes an empty report, even
            // though the Lua file holds the key life.
            var (dir, output) = Run("\n", ("ModParser-3_0.lua", "\t[\"life\"] = 1,\n"));
            Assert.Contains("未能加载文件：英汉对照.json", output);
            Assert.Equal("", File.ReadAllText(Path.Combine(dir, "未处理.json")));

            File.WriteAllText(Path.Combine(dir, "英汉对照.json"), "");
            // Now that a lookup file is present, the typed nothere.lua is the only missing file.
            Assert.Contains("未能加载文件：nothere.lua", RunIn(dir, "nothere.lua\n"));
        }
    }
}
