using System;
using System.IO;
using Xunit;

// The app's statics (Xamarin.Forms, the settings, the messaging service) are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DravoDor.Tests
{
    public class Startup
    {
        static string NewDataDirectory() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dravodor-test-" + Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void FirstStartShowsTheWelcomeScreenAndAStoredMemberSkipsIt()
        {
            var data = NewDataDirectory();
            using (var phone = new Phone.Phone(data))
            {
                var screen = phone.Screen();
                Assert.Contains("Welcome To ElneTor", screen);
                Assert.Contains("Get Started", screen);
            }

            Helper.Settings.Current.EFID = "EF1001";
            using (var phone = new Phone.Phone(data))
                Assert.DoesNotContain("Welcome To ElneTor", phone.Screen());
        }
    }
}
