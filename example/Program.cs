using System;

public static class Program {
  public static void Main() {
    var game = new Game("game.prefs");
    Console.WriteLine(game.Screen());
    string line;
    while ((line = Console.ReadLine()) != null && line.Trim() != "quit") {
      if (line.Trim().Length == 0) continue;
      Console.WriteLine("> " + line);
      Console.WriteLine(game.Execute(line));
    }
  }
}
