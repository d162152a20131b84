using System;

namespace braraVia.AutoCADMap.Transform
{
/// <summary>
/// A numbered point of a point file: the Id pairs the source point with its target point.
/// </summary>
public class Point
  {
  public string Id { get; private set; }
  public double X { get; private set; }
  public double Y { get; private set; }
  public double Z { get; private set; }

  public Point(string id,double x,double y,double z)
    {
    Id = id;
    X = x;
    Y = y;
    Z = z;
    }

  public double DistanceTo(Point other)
    {
    return Math.Sqrt((other.X - X) * (other.X - X) + (other.Y - Y) * (other.Y - Y) + (other.Z - Z) * (other.Z - Z));
    }

  public override string ToString()
    {
    return string.Format(System.Globalization.CultureInfo.InvariantCulture,"{0} ({1:0.###},{2:0.###},{3:0.###})",Id,X,Y,Z);
    }
  }
}
