// Stand-in for the game engine (headless): the host program, a thin shell over UnityEngine.Headless that reads commands one a line.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

static class Program
{
    const string Usage = "usage: UnityPlayer [--data DIR] [--mobile] [--language NAME] [SCRIPT]";

    static int Main(string[] args)
    {
        string data = null, script = null;
        bool mobile = false;
        SystemLanguage? language = null;
        for (int i = 0; i < args.Length; i++)
        {
            string a = args[i];
            if (a == "--data" && i + 1 < args.Length) data = args[++i];
            else if (a == "--mobile") mobile = true;
            else if (a == "--language" && i + 1 < args.Length)
            {
                if (!Enum.TryParse(args[++i], true, out SystemLanguage lang) || !Enum.IsDefined(typeof(SystemLanguage), lang))
                {
                    Console.Error.WriteLine("unknown language: " + args[i]);
                    return 2;
                }
                language = lang;
            }
            else if (a == "--help" || a == "-h") { Console.WriteLine(Usage); return 0; }
            else if (a.StartsWith("--")) { Console.Error.WriteLine("unknown option: " + a); Console.Error.WriteLine(Usage); return 2; }
            else if (script == null) script = a;
            else { Console.Error.WriteLine(Usage); return 2; }
        }

        TextReader input;
        if (script != null)
        {
            if (!File.Exists(script)) { Console.Error.WriteLine("script not found: " + script); return 2; }
            input = new StreamReader(script);
        }
        else input = Console.In;

        Headless.Start(data, mobile, language);
        string line;
        int lineNo = 0;
        while ((line = input.ReadLine()) != null)
        {
            lineNo++;
            string cmd = StripComment(line).Trim();
            if (cmd.Length == 0) continue;
            try
            {
                if (!Run(cmd)) break;
            }
            catch (Exception e)
            {
                Console.WriteLine("line " + lineNo + ": " + cmd + ": " + e.Message);
            }
            Console.Out.Flush();
        }
        Headless.Quit();
        Console.Out.Flush();
        return 0;
    }

    // '#' at the start of a line or after white space starts a comment.
    static string StripComment(string line)
    {
        for (int i = 0; i < line.Length; i++)
            if (line[i] == '#' && (i == 0 || char.IsWhiteSpace(line[i - 1]))) return line.Substring(0, i);
        return line;
    }

    static string Unquote(string s)
    {
        s = s.Trim();
        if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') return s.Substring(1, s.Length - 2);
        return s;
    }

    static float F(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

    static bool IsNumber(string s) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _);

    static KeyCode K(string s)
    {
        if (Enum.TryParse(s.Trim(), true, out KeyCode k) && Enum.IsDefined(typeof(KeyCode), k)) return k;
        throw new ArgumentException("unknown key " + s.Trim());
    }

    // Runs one command; false means quit.
    static bool Run(string cmd)
    {
        int sp = cmd.IndexOfAny(new[] { ' ', '\t' });
        string verb = (sp < 0 ? cmd : cmd.Substring(0, sp)).ToLowerInvariant();
        string rest = sp < 0 ? "" : cmd.Substring(sp + 1).Trim();
        string[] w = rest.Length == 0 ? new string[0] : rest.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        switch (verb)
        {
            case "wait":
                Need(w, 1, "wait S");
                Headless.Wait(F(w[0]));
                return true;
            case "screen":
                Console.Write(Headless.ScreenText());
                return true;
            case "click":
                if (w.Length == 2 && IsNumber(w[0]) && IsNumber(w[1])) { Headless.Click(F(w[0]), F(w[1])); return true; }
                if (rest.Length == 0) throw new ArgumentException("usage: click TEXT | click X Y");
                if (!Headless.Click(Unquote(rest))) Console.WriteLine("click: nothing on the screen shows \"" + Unquote(rest) + "\"");
                return true;
            case "key":
                Need(w, 1, "key K");
                Headless.Key(K(w[0]));
                return true;
            case "hold":
            {
                Need(w, 2, "hold K[,K2] S");
                string[] names = string.Join("", w, 0, w.Length - 1).Split(',', StringSplitOptions.RemoveEmptyEntries);
                var keys = Array.ConvertAll(names, K);
                Headless.Hold(F(w[w.Length - 1]), keys);
                return true;
            }
            case "type":
                Headless.Type(Unquote(rest));
                return true;
            case "touch":
                Need(w, 3, "touch X Y S");
                Headless.Touch(F(w[0]), F(w[1]), F(w[2]));
                return true;
            case "drag":
                Need(w, 5, "drag X1 Y1 X2 Y2 S");
                Headless.Drag(F(w[0]), F(w[1]), F(w[2]), F(w[3]), F(w[4]));
                return true;
            case "find":
            {
                if (rest.Length == 0) throw new ArgumentException("usage: find NAME");
                string name = Unquote(rest);
                string found = Headless.Find(name);
                Console.Write(found.Length > 0 ? found : "find: no object named \"" + name + "\"\n");
                return true;
            }
            case "quit":
            case "exit":
                return false;
            default:
                throw new ArgumentException("unknown command");
        }
    }

    static void Need(string[] w, int n, string usage)
    {
        if (w.Length < n) throw new ArgumentException("usage: " + usage);
    }
}
