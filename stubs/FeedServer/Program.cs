// A stand-in for the feed server that the program reads, which can't be reached here. It serves
// the feed for a day offset from a data file:
//     dotnet run --project stubs/FeedServer -- PORT FILE
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

class Program
{
    static void Main(string[] args)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
        listener.Start();
        Console.WriteLine($"Serving the feed from {args[1]} on 127.0.0.1:{args[0]}");
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            HttpListenerResponse response = context.Response;
            // The day offset stands in the path's "f_1_{offset}_2_en_1" part
            Match path = Regex.Match(context.Request.Url.AbsolutePath, @"/f_1_(-?\d+)_2_en_1$");
            if (!path.Success)
            {
                response.StatusCode = 404;
            }
            else if (context.Request.Headers["x-fsign"] == null)
            {
                response.StatusCode = 403;
            }
            else
            {
                response.ContentType = "text/plain; charset=utf-8";
                response.OutputStream.Write(Encoding.UTF8.GetBytes(Feed(args[1], int.Parse(path.Groups[1].Value))));
            }
            response.Close();
        }
    }

    // Each line of the file is "day offset|HH:mm|Country: League|match id|home|away", the day
    // counted from today in UTC and the time in UTC. The file is read anew at each request.
    static string Feed(string file, int offset)
    {
        var feed = new StringBuilder();
        var matches = File.ReadLines(file)
            .Select(line => line.Split('|'))
            .Where(fields => fields.Length == 6 && int.Parse(fields[0]) == offset);
        foreach (var league in matches.GroupBy(fields => fields[2]))
        {
            feed.Append($"ZA÷{league.Key}¬");
            foreach (string[] fields in league)
            {
                DateTime start = DateTime.UtcNow.Date.AddDays(offset) + TimeSpan.Parse(fields[1]);
                feed.Append($"AA÷{fields[3]}¬AD÷{new DateTimeOffset(start).ToUnixTimeSeconds()}¬CX÷{fields[4]}¬AF÷{fields[5]}¬");
            }
        }
        return feed.ToString();
    }
}
