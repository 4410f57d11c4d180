using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DravoDor.Server;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace DravoDor.Tests
{
    /// <summary>A fresh phone with its own preferences, against its own server stand-in.</summary>
    public sealed class Device : IDisposable
    {
        public readonly string Data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dravodor-test-" + Guid.NewGuid().ToString("N"))).FullName;
        public WebApplication Server;
        public string Url;
        public Phone.Phone Phone;
        public string Screen;

        public Device(bool server = true, bool start = true)
        {
            if (server)
            {
                Server = ServerHost.Start("http://127.0.0.1:0");
                Url = Server.Urls.First();
            }
            if (start)
                Start();
        }

        public string Start()
        {
            Phone?.Dispose();
            Phone = new Phone.Phone(Data, Url);
            return Screen = Phone.Screen();
        }

        public string Run(string command) => Screen = Phone.Run(command);

        /// <summary>The number of the first element on screen whose line holds the text.</summary>
        public int Find(string text)
        {
            var line = Screen.Split('\n').FirstOrDefault(l => l.Contains(text) && Regex.IsMatch(l, @"\[\d+\]"));
            Assert.True(line != null, "no element '" + text + "' on screen:\n" + Screen);
            return int.Parse(Regex.Match(line, @"\[(\d+)\]").Groups[1].Value);
        }

        /// <summary>Waits (up to 10 s) until the text is on screen, for what the app does in its own time.</summary>
        public string See(string text)
        {
            for (int i = 0; i < 20 && !Screen.Contains(text); i++)
                Run("wait 0.5");
            return Screen;
        }

        public string Tap(string text)
        {
            See(text);
            return Run("tap " + Find(text));
        }

        public string Type(string placeholder, string value) => Run("type " + Find("'" + placeholder) + " " + value);

        public void Dispose()
        {
            Phone?.Dispose();
            Server?.StopAsync().Wait();
        }
    }
}
