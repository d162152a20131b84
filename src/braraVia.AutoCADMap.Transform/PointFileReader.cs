using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace braraVia.AutoCADMap.Transform
{
/// <summary>
/// Pairs the points of a source and a target point file by their Id into transformation vectors.
/// </summary>
public class PointFileReader
  {
  private CancellationTokenSource cancel;

  public Points SourcePoints { get; private set; }
  public Points TargetPoints { get; private set; }
  public TransformVectors Vectors { get; private set; }

  /// <summary>Progress of the generation in percent; it may come from a worker thread.</summary>
  public event ProgressChangedEventHandler ReadingProgress;
  /// <summary>
  /// Raised on the caller's thread when a generation ends; ExceptionObject holds its failure, and is
  /// null after a cancellation too.
  /// </summary>
  public event UnhandledExceptionEventHandler ReadingCompleted;

  public PointFileReader(Points source,Points target)
    {
    SourcePoints = source;
    TargetPoints = target;
    Vectors = new TransformVectors();
    }

  /// <summary>
  /// Generates the vectors in the background from every source point whose Id is also a target point.
  /// </summary>
  public async void GenerateVectorsAsync()
    {
    cancel = new CancellationTokenSource();
    CancellationToken token = cancel.Token;
    Vectors = new TransformVectors();
    Exception failure = null;
    try { Vectors = await Task.Run(() => Generate(token),token); }
    catch(OperationCanceledException) { }
    catch(Exception ex) { failure = ex; }
    ReadingCompleted?.Invoke(this,new UnhandledExceptionEventArgs(failure,failure != null));
    }

  public void CancelGeneratingVectors()
    {
    cancel?.Cancel();
    }

  private TransformVectors Generate(CancellationToken token)
    {
    TransformVectors vectors = new TransformVectors();
    for(int i = 0; i < SourcePoints.Count; i++)
      {
      token.ThrowIfCancellationRequested();
      Point target = TargetPoints.Find(p => p.Id == SourcePoints[i].Id);
      if(target != null) vectors.Add(SourcePoints[i],target);
      ReadingProgress?.Invoke(this,new ProgressChangedEventArgs((i + 1) * 100 / SourcePoints.Count,null));
      }
    return vectors;
    }
  }
}
