using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace braraVia.AutoCADMap.Transform
{
/// <summary>
/// The points of one point file: lines "Id X Y [Z]", separated by blanks, commas, semicolons or
/// tabs; lines of another form are skipped.
/// </summary>
public class Points : List<Point>
  {
  private static readonly char[] separators = { ' ', ',', ';', '\t' };

  public string Filename { get; private set; }

  /// <summary>
  /// Raised on the caller's thread when a read ends; IsTerminating tells that no point could be read.
  /// </summary>
  public event UnhandledExceptionEventHandler ReadingCompleted;

  /// <summary>
  /// Reads the file in the background and replaces the points held so far.
  /// </summary>
  public async void ReadAsync(string filename)
    {
    Filename = filename;
    Clear();
    Exception failure = null;
    try { AddRange(await Task.Run(() => Read(filename))); }
    catch(Exception ex) { failure = ex; }
    ReadingCompleted?.Invoke(this,new UnhandledExceptionEventArgs(failure,failure != null || Count == 0));
    }

  private static List<Point> Read(string filename)
    {
    List<Point> points = new List<Point>();
    foreach(string line in File.ReadAllLines(filename))
      {
      string[] items = line.Split(separators,StringSplitOptions.RemoveEmptyEntries);
      double x,y,z = 0;
      if(items.Length >= 3 && items.Length <= 4 &&
        double.TryParse(items[1],NumberStyles.Float,CultureInfo.InvariantCulture,out x) &&
        double.TryParse(items[2],NumberStyles.Float,CultureInfo.InvariantCulture,out y) &&
        (items.Length == 3 || double.TryParse(items[3],NumberStyles.Float,CultureInfo.InvariantCulture,out z)))
        points.Add(new Point(items[0],x,y,z));
      }
    return points;
    }
  }
}
