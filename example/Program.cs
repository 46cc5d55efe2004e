// A short host: sets the configuration folder, signs the user in, loads the module, then makes one
// module call for each line of standard input and prints what it gives back.
// Usage: dotnet run --project example -- <settings folder> <user>
using MelraZo.Common.Abstractions;
using MelraZo.ImageAdjust;
using MelraZo.ImageAdjust.Abstrations;
using Newtonsoft.Json;
using System;

CortexContext.Default.Configuration.Folder = args[0];
CortexContext.Default.Authentication.User = args[1];
var module = new ImageAdjustModule();
module.OnUserLoggedIn(CortexContext.Default.Authentication);

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var key = words.Length > 1 ? words[1] : null;
    try
    {
        switch (words.Length > 0 ? words[0] : "")
        {
            case "set":
                await module.SetCurrenSettingAsync(Enum.Parse<ImageAdjustSettingTypes>(key), int.Parse(words[2]));
                break;
            case "on":
            case "off":
                await module.SetCurrentImageAdjustEnabled(words[0] == "on");
                break;
            case "save":
                module.SaveCurrentSetting(key);
                break;
            case "get":
                Console.WriteLine(JsonConvert.SerializeObject(module.GetSetting(key)));
                continue;
            case "apply":
                Console.WriteLine(JsonConvert.SerializeObject(await module.GetSettingAndApplyAsync(key)));
                continue;
            case "reset":
                await module.ResetCurrentSettingAsync();
                break;
            case "update":
                module.OnUserUpdate(CortexContext.Default.Authentication);
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                continue;
        }
        Console.WriteLine("ok");
    }
    catch (Exception e)
    {
        Console.WriteLine(e.GetType().Name + ": " + e.Message);
    }
}
module.Dispose(ShutdownTypes.Exit);
