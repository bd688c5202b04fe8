// Console front of the PhoneHost stand-in for the phone's platform layer (not part of the app):
// prints the screen after every step and reads one command a line from standard input.
using PhoneHost;

var phone = new Phone(() => Console.ReadLine() ?? "", Console.WriteLine);
Console.WriteLine(phone.Screen());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (string.IsNullOrWhiteSpace(line)) continue;
    try
    {
        phone.Run(line);
    }
    catch (Exception ex)
    {
        Console.WriteLine($"ERROR {ex.Message}");
    }
    Console.WriteLine(phone.Screen());
}
