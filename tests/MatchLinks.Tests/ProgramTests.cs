/*
 * Tests drive the MatchLinks program end to end. Run serves scripted feed text on a free local
 * port, points FEED_BASE_URL at it, pipes scripted answers into Console.In, invokes the entry
 * point, then returns the console lines, each request's day offset and x-fsign header, and the
 * lines of link.txt. Tests choose zones by their position in this machine's system zone list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

// Each test runs the program through its entry point, with Console.In holding every answer,
// Console.Out captured and FEED_BASE_URL pointing at a feed served here. The tests share one
// class so that they never run at once.
public class ProgramTests
{
    static readonly List<TimeZoneInfo> Zones = TimeZoneInfo.GetSystemTimeZones().ToList();
    const string Invalid = "Invalid input. Please enter a number from the list.";

    /// <summary>
    /// A 1-based menu number; an id not in the list gives 0.
    /// </summary>
    static int ZoneNumber(string id) => Zones.FindIndex(z => z.Id == id) + 1;

    // feed gives the text for a day offset, or null for a request that fails with 500.
    static (string[] output, List<(int offset, string sign)> requests, string[] links) Run(string input, Func<int, string> feed)
    {
        // Port 0 makes the OS pick a free port, which is freed again so HttpListener can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var requests = new List<(int, string)>();
        Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                // The whole path must be the offset, so FEED_BASE_URL's {0} is filled with the
                // bare offset, e.g. "/-3".
                int offset = int.Parse(context.Request.Url.AbsolutePath.Trim('/'));
                requests.Add((offset, context.Request.Headers["x-fsign"]));
                string body = feed(offset);
                context.Response.StatusCode = body == null ? 500 : 200;
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body ?? ""));
                context.Response.Close();
            }
        });

        string linkPath = Path.Combine(AppContext.BaseDirectory, "link.txt");
        // Deleting it first keeps a file left by an earlier test from being read as this run's
        // output.
        File.Delete(linkPath);
        Environment.SetEnvironmentVariable("FEED_BASE_URL", $"http://127.0.0.1:{port}/{{0}}");
        var output = new StringWriter();
        Console.SetIn(new StringReader(input));
        Console.SetOut(output);
        Assembly.Load("MatchLinks").EntryPoint.Invoke(null, new object[] { new string[0] });
        listener.Stop();
        // Splitting on NewLine leaves an empty last element after the final line.
        return (output.ToString().Split(Environment.NewLine), requests, File.ReadAllLines(linkPath));
    }

    [Fact]
    public void TimeZonePromptListsTheZonesAndRepromptsUntilANumberFromTheList()
    {
        // "0" is out of range and "abc" is not a number, giving two Invalid lines before UTC is
        // accepted; "8" then picks Today.
        var (output, _, links) = Run($"0\nabc\n{ZoneNumber("UTC")}\n8\n", offset => null);

        Assert.Equal(Zones.Select((z, i) => $"{i + 1}. {z.Id} ({z.BaseUtcOffset})"), output.Skip(1).Take(Zones.Count));
        Assert.Equal(new[] { Invalid, Invalid, "Select a date from the list below and enter the corresponding number:" },
            output.Skip(Zones.Count + 1).Take(3));
        // Every request failed, and the file is still written.
        Assert.Empty(links);
    }

    [Fact]
    public void DatePromptListsFifteenDaysAroundTodayInTheChosenZone()
    {
        // This zone runs at UTC+14, so its date is often a day ahead of UTC's and shows whether
        // the list follows the chosen zone.
        TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById("Pacific/Kiritimati");
        DateTime today = TimeZoneInfo.ConvertTime(DateTime.UtcNow, zone).Date;

        var (output, _, _) = Run($"{ZoneNumber(zone.Id)}\n16\n8\n", offset => null);

        // Item 8 is today, so item i is today plus i-8 days: 1 is seven days back, 15 seven ahead,
        // and 16 is rejected.
        var expected = Enumerable.Range(1, 15).Select(i => $"{i}. " + (i == 7 ? "Yesterday" : i == 8 ? "Today" :
            i == 9 ? "Tomorrow" : today.AddDays(i - 8).ToString("dd.MM.yyyy")));
        Assert.Equal(expected.Append(Invalid), output.Skip(Zones.Count + 2).Take(16));
    }

    [Fact]
    public void LinkListKeepsTheChosenDaysMatchesOnceInStartTimeOrder()
    {
        TimeZoneInfo samoa = TimeZoneInfo.FindSystemTimeZoneById("Pacific/Pago_Pago");
        DateTime day = TimeZoneInfo.ConvertTime(DateTime.UtcNow, samoa).Date.AddDays(-2);
        // The given hour of the chosen day in Pago Pago (UTC-11), in unix seconds.
        long At(int hour) => new DateTimeOffset(day.AddHours(hour), TimeSpan.FromHours(-11)).ToUnixTimeSeconds();
        // Offset -2 has no entry and fails with 500. m0 has no league before it, m2 starts on the
        // next day, m1 repeats in milliseconds, and two entries have an empty id or a non-numeric
        // time.
        var feeds = new Dictionary<int, string>
        {
            [-3] = $"AA÷m0¬AD÷{At(0)}¬CX÷H0¬AF÷A0¬ZA÷Spain: Liga¬AA÷m1¬AD÷{At(20)}¬CX÷H1¬AF÷A1¬AA÷m2¬AD÷{At(24)}¬CX÷H2¬AF÷A2¬",
            [-1] = $"ZA÷Spain: Liga¬AA÷m1¬AD÷{At(20) * 1000}¬CX÷H1¬AF÷A1¬ZA÷World¬AA÷m3¬AD÷{At(12)}¬CX÷H3¬AF÷A3¬" +
                   $"AA÷¬AD÷{At(13)}¬CX÷H4¬AF÷A4¬AA÷m5¬AD÷soon¬CX÷H5¬AF÷A5¬",
        };

        var (_, requests, links) = Run($"{ZoneNumber(samoa.Id)}\n6\n", offset => feeds.GetValueOrDefault(offset));

        // That Samoa day spans 11:00 UTC to 11:00 UTC next day, so with -3, -2 and -1 fetched it
        // lies three days before today's UTC date.
        Assert.Equal(new[] { -3, -2, -1 }, requests.Select(r => r.offset));
        Assert.All(requests, r => Assert.NotNull(r.sign));
        string date = day.ToString("dd.MM.yyyy");
        // The host is stripped so only path, league and time fields are compared.
        Assert.Equal(new[]
        {
            $"1. /match/m0/ N/A ||| N/A ||| H0 #-# A0 ||| 00:00 ||| {date}",
            $"2. /match/m3/ World ||| N/A ||| H3 #-# A3 ||| 12:00 ||| {date}",
            $"3. /match/m1/ Spain ||| Liga ||| H1 #-# A1 ||| 20:00 ||| {date}",
        }, links.Select(l => Regex.Replace(l, "https://[^/]+", "")));
    }
}
