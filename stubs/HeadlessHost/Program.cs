// Plays the platform and the OS that start the app on Windows (see Head), and the page and the
// user, one command a line on standard input.
using HeadlessHost;

int width = args.Length > 0 ? int.Parse(args[0]) : 1920;
int height = args.Length > 1 ? int.Parse(args[1]) : 1080;
double density = args.Length > 2 ? double.Parse(args[2], System.Globalization.CultureInfo.InvariantCulture) : 1;

var output = TextWriter.Synchronized(Console.Out);
var head = await Head.StartAsync(output, width, height, density);
while (!head.IsClosed && Console.ReadLine() is { } line)
{
    if (!string.IsNullOrWhiteSpace(line))
        await head.RunAsync(line.Trim());
}
head.Dispose();
