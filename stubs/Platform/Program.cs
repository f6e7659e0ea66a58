// PLACEHOLDER (issue 4)
Console.WriteLine("platform");
