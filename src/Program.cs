using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.IO;

class Program
{
    static async Task Main(string[] args)
    {
        // Dynamically generate options for available time zones
        var timeZones = TimeZoneInfo.GetSystemTimeZones();
        Console.WriteLine("Select a time zone from the list below and enter the appropriate number:");
        for (int i = 0; i < timeZones.Count; i++)
        {
            Console.WriteLine($"{i + 1}. {timeZones[i].Id} ({timeZones[i].BaseUtcOffset})");
        }

        // The value -1 is a sentinel outside the valid range, so the prompt loop runs until a
        // number between 1 and Count is entered.
        int selectedTimeZoneIndex = -1;
        while (selectedTimeZoneIndex < 0 || selectedTimeZoneIndex >= timeZones.Count)
        {
            string input = Console.ReadLine();
            if (int.TryParse(input, out int index) && index >= 1 && index <= timeZones.Count)
            {
                // The list shown to the user is 1-based, while the index is 0-based.
                selectedTimeZoneIndex = index - 1;
            }
            else
            {
                Console.WriteLine("Invalid input. Please enter a number from the list.");
            }
        }

        TimeZoneInfo selectedTimeZone = timeZones[selectedTimeZoneIndex];

        // Calculate options for number of days
        DateTime today = TimeZoneInfo.ConvertTime(DateTime.UtcNow, selectedTimeZone).Date;
        // The range gives 15 choices, from -7 to +7, including today.
        const int minDayOffset = -7;
        const int maxDayOffset = 7;

        // Generate date options
        List<Tuple<int, DateTime>> dateOptions = new List<Tuple<int, DateTime>>();
        for (int offset = minDayOffset; offset <= maxDayOffset; offset++)
        {
            DateTime date = today.AddDays(offset);
            dateOptions.Add(new Tuple<int, DateTime>(offset, date));
        }
        
        // Display options and get user input
        Console.WriteLine("Select a date from the list below and enter the corresponding number:");
        for (int i = 0; i < dateOptions.Count; i++)
        {
            var option = dateOptions[i];
            // Only the offsets -1, 0 and 1 get word labels. Every other option shows its date.
            string label = option.Item1 == -1 ? "Yesterday" :
                            option.Item1 == 0 ? "Today" :
                            option.Item1 == 1 ? "Tomorrow" :
                            option.Item2.ToString("dd.MM.yyyy");
            Console.WriteLine($"{i + 1}. {label}");
        }

        int selectedDateIndex = -1;
        while (selectedDateIndex < 0 || selectedDateIndex >= dateOptions.Count)
        {
            string input = Console.ReadLine();
            if (int.TryParse(input, out int index) && index >= 1 && index <= dateOptions.Count)
            {
                selectedDateIndex = index - 1;
            }
            else
            {
                Console.WriteLine("Invalid input. Please enter a number from the list.");
            }
        }

        Tuple<int, DateTime> selectedDateOption = dateOptions[selectedDateIndex];
        DateTime selectedDate = selectedDateOption.Item2;

        // Define the base URL and x-fsign value
        string baseUrl = Environment.GetEnvironmentVariable("FEED_BASE_URL") ?? "https://global.flashscore.ninja/2/x/feed/f_1_{0}_2_en_1";

        string xFSign = "YOUR_X_FSIGN";

        // Define the output file path
        string outputPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "link.txt");

        // List to collect all matches across the three days (offsets from user selection: -1, 0, +1)
        List<(string matchUrl, DateTime matchDateTime)> allMatches = new List<(string, DateTime)>();

        // Loop through the three consecutive days (-1, 0, +1 from the user-selected date)
        for (int offset = -1; offset <= 1; offset++)
        {
            // The feed takes a day offset from today, not a date, so the chosen offset and its two
            // neighbours are requested. For example, a choice of -7 fetches -8, -7 and -6.
            // Neighbouring days are needed because the feed's days need not line up with the
            // chosen zone's midnight.
            string dayParam = (selectedDateOption.Item1 + offset).ToString();
            string url = string.Format(baseUrl, dayParam);

            // Each day is fetched in its own try block, so one failed request does not stop the
            // others. The file is still written, and is empty if every request fails.
            try
            {
                // Create an HttpClient instance for each request and dispose of it afterwards
                using (var client = new HttpClient())
                {
                    // Add the x-fsign header to the request
                    client.DefaultRequestHeaders.Add("x-fsign", xFSign);

                    // Send a GET request to the specified URL
                    HttpResponseMessage response = await client.GetAsync(url);
                    response.EnsureSuccessStatusCode(); // Throws if the status code is not successful

                    // Read the response content as a string
                    string responseBody = await response.Content.ReadAsStringAsync();

                    // Process the API response and extract data for matches
                    List<(string matchUrl, DateTime matchDateTime)> matches = ExtractMatches(responseBody, selectedTimeZone, selectedDate);
                    allMatches.AddRange(matches);
                }
            }
            catch (Exception ex)
            {
                // A failed request is skipped, and the user is told which day is missing
                Console.WriteLine($"Could not fetch the feed for day offset {dayParam}: {ex.Message}");
            }
        }

        // Remove duplicates by grouping by matchUrl and sort matches by date
        List<string> sortedUniqueMatches = allMatches
            .GroupBy(m => m.matchUrl)
            .Select(g => g.First())
            .OrderBy(m => m.matchDateTime)
            .Select(m => m.matchUrl)
            .Select((match, index) => $"{index + 1}. {match}")
            .ToList();

        // Write the sorted and unique matches to the file
        File.WriteAllLines(outputPath, sortedUniqueMatches);
    }

    // Method to extract match data without full JSON deserialization
    static List<(string matchUrl, DateTime matchDateTime)> ExtractMatches(string responseBody, TimeZoneInfo timeZone, DateTime selectedDate)
    {
        // Split the response into sections using "ZA÷" (league header) and "AA÷" (match details)
        string[] sections = Regex.Split(responseBody, @"(?=ZA÷|AA÷)");
        List<(string, DateTime)> matches = new List<(string, DateTime)>();
        // League fields carry over to every following match until the next "ZA÷" header replaces
        // them. Matches before any header get "N/A".
        string currentLeagueCountry = "N/A";
        string currentLeagueName = "N/A";

        // Regex to parse key/value fields ("ZA÷Country: League¬...")
        Regex fieldRegex = new Regex(@"(?<key>[A-Z]{2})÷(?<value>[^¬]+)¬?");
        // Compute the start and end of the selected date as DateTime objects
        DateTime selectedStart = selectedDate.Date;
        // This is the last tick of the selected day, which makes the inclusive comparison below
        // cover exactly one calendar day.
        DateTime selectedEnd = selectedStart.AddDays(1).AddTicks(-1);

        foreach (string section in sections)
        {
            if (string.IsNullOrWhiteSpace(section))
                continue;

            // Process league header
            if (section.StartsWith("ZA÷"))
            {
                MatchCollection leagueMatches = fieldRegex.Matches(section);
                foreach (Match m in leagueMatches)
                {
                    string key = m.Groups["key"].Value;
                    string value = m.Groups["value"].Value;
                    if (key == "ZA")
                    {
                        // Format: "Country: League"
                        string[] parts = value.Split(new char[] { ':' });
                        // A header with no ':' becomes the country in full, and the league name is
                        // set to "N/A".
                        currentLeagueCountry = parts[0].Trim();
                        currentLeagueName = parts.Length >= 2 ? parts[1].Trim() : "N/A";
                    }
                }
            }
            // Process match details
            else if (section.StartsWith("AA÷"))
            {
                MatchCollection matchData = fieldRegex.Matches(section);
                Dictionary<string, string> fields = new Dictionary<string, string>();
                foreach (Match m in matchData)
                {
                    // If a key repeats within one section, the last value wins.
                    fields[m.Groups["key"].Value] = m.Groups["value"].Value;
                }

                // Matches without an "AA" id are excluded by the filter below.
                string matchId = fields.ContainsKey("AA") ? fields["AA"] : "N/A";
                string homeTeam = fields.ContainsKey("CX") ? fields["CX"] : "N/A";
                string awayTeam = fields.ContainsKey("AF") ? fields["AF"] : "N/A";
                string startTimeUnixStr = fields.ContainsKey("AD") ? fields["AD"] : "0";

                // Convert Unix time to DateTime (handle milliseconds if needed)
                DateTime matchDateTime;
                if (long.TryParse(startTimeUnixStr, out long unixTime))
                {
                    // This threshold is 10^12. Second-based times for present-day dates are about
                    // 1.7e9, while millisecond-based ones are about 1.7e12, so the two ranges do
                    // not overlap.
                    if (unixTime > 1000000000000) // Likely in milliseconds
                    {
                        // Every match is shifted by the zone's offset on the selected date, not on
                        // the match's own instant. A match close to a daylight-saving change
                        // therefore gets that date's offset.
                        matchDateTime = DateTimeOffset.FromUnixTimeMilliseconds(unixTime)
                                            .ToOffset(timeZone.GetUtcOffset(selectedDate))
                                            .DateTime;
                    }
                    else
                    {
                        matchDateTime = DateTimeOffset.FromUnixTimeSeconds(unixTime)
                                            .ToOffset(timeZone.GetUtcOffset(selectedDate))
                                            .DateTime;
                    }
                }
                else
                {
                    // MinValue always falls before selectedStart, so a match whose start time
                    // cannot be parsed is dropped by the filter below.
                    matchDateTime = DateTime.MinValue;
                }

                // Only include matches that occur on the selected date and have a valid match ID
                if (matchDateTime >= selectedStart && matchDateTime <= selectedEnd && matchId != "N/A")
                {
                    string timeStr = matchDateTime != DateTime.MinValue ? matchDateTime.ToString("HH:mm") : "N/A";
                    string dateStr = matchDateTime != DateTime.MinValue ? matchDateTime.ToString("dd.MM.yyyy") : "N/A";

                    // matchDateTime is returned alongside this text so that sorting uses the real
                    // time, not the formatted string.
                    string formattedMatch = $"https://www.flashscore.com/match/{matchId}/ {currentLeagueCountry} ||| {currentLeagueName} ||| {homeTeam} #-# {awayTeam} ||| {timeStr} ||| {dateStr}";
                    matches.Add((formattedMatch, matchDateTime));
                }
            }
        }

        return matches;
    }
}
