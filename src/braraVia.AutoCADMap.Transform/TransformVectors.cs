/*
 * Pairs each source point with its target point and keeps at most one pair per source point id.
 */
using System.Collections.Generic;
using System.Linq;

namespace braraVia.AutoCADMap.Transform
{
public struct TransformVector
  {
  public Point Source { get; private set; }
  public Point Target { get; private set; }
  /// <summary>
  /// Recomputed from the two points on every access.
  /// </summary>
  public double Length { get { return Source.DistanceTo(Target); } }

  public TransformVector(Point source,Point target) : this()
    {
    Source = source;
    Target = target;
    }
  }

public class TransformVectors : List<TransformVector>
  {
  /// <summary>
  /// The first pair for a source id wins; later pairs with the same id are dropped without notice.
  /// </summary>
  public void Add(Point source,Point target)
    {
    if(!HasPoint(source.Id)) Add(new TransformVector(source,target));
    }

  public bool HasPoint(string id)
    {
    return this.Any(v => v.Source.Id == id);
    }

  public IEnumerable<Point> SourcePoints { get { return this.Select(v => v.Source); } }
  public IEnumerable<Point> TargetPoints { get { return this.Select(v => v.Target); } }
  }
}
