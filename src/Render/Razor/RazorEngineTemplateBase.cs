/*
 * Base class for compiled Razor templates. Generated code overrides ExecuteAsync and calls the
 * Write methods. Output goes straight to a StreamWriter over the destination, or to an in-memory
 * buffer while buffering is on. Init must run first, and every write checks both initialisation
 * and the cancellation token. Partitions mark points in the buffer so later output can be dropped,
 * while ReleaseBuffer sends the whole buffer out.
 */
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Render.Data.Model;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Render.Razor;

public abstract class RazorEngineTemplateBase : IDisposable
{
  /// <summary>
  /// Collects output while BufferEnabled is true. It reaches the destination only through
  /// ReleaseBuffer.
  /// </summary>
  private readonly StringBuilder _buffer = new StringBuilder();
  /// <summary>
  /// Buffer lengths saved by HoldPartition. Nested holds are undone in reverse order.
  /// </summary>
  private readonly Stack<int> _partitionIndexes = new Stack<int>();

  public virtual TemplateDataModel Model { get; private set; }

  public virtual bool BufferEnabled { get; protected set; }

  private string _attributeSuffix { get; set; }

  private Stream _destination { get; set; }

  private StreamWriter _destinationWriter { get; set; }

  private bool _initialized { get; set; }

  private CancellationToken _cancellationToken { get; set; }

  /// <summary>
  /// Must be called before any write. The writer is created here and is disposed with the template.
  /// Once <paramref name="ct"/> is cancelled, the next write throws and the render stops.
  /// </summary>
  public void Init(Stream destination, TemplateDataModel model, Encoding enc = null, CancellationToken ct = default)
  {
    this._initialized = true;
    this._cancellationToken = ct;
    this._destination = destination ?? throw new ArgumentNullException(nameof (destination));
    this.Model = model ?? throw new ArgumentNullException(nameof (model));
    this._destinationWriter = new StreamWriter(destination, enc, -1, leaveOpen: true);
  }

  public virtual void HoldPartition()
  {
    this.ThrowIfNotInitialized();
    // Example: with 10 buffered chars this pushes 10. Writing "abc" makes 13, and DisposePartition
    // then cuts back to 10.
    this._partitionIndexes.Push(this._buffer.Length);
    this.BufferEnabled = true;
  }

  public virtual void ReleaseBuffer()
  {
    this.ThrowIfNotInitialized();
    // Does nothing when not buffering.
    if (!this.BufferEnabled)
      return;
    this._destinationWriter.Write(this._buffer);
    this.BufferEnabled = false;
    // All marks are dropped. A DisposePartition without a new HoldPartition then fails on the
    // empty stack.
    this._partitionIndexes.Clear();
    this._buffer.Clear();
  }

  public virtual void DisposePartition()
  {
    this.ThrowIfNotInitialized();
    // Buffering stays on after this. Only ReleaseBuffer turns it off.
    int partitionIndex = this._partitionIndexes.Pop();
    this._buffer.Remove(partitionIndex, this._buffer.Length - partitionIndex);
  }

  /// <summary>
  /// Blocks on ExecuteAsync, so both entry points run the same template body.
  /// </summary>
  public virtual void Execute() => this.ExecuteAsync().GetAwaiter().GetResult();

  /// <summary>
  /// Does nothing here. Generated templates override it with the body.
  /// </summary>
  public virtual Task ExecuteAsync() => Task.CompletedTask;

  public void WriteLiteral(string literal = null) => this.Write((object) literal);

  public virtual Task WriteLiteralAsync(string literal = null)
  {
    this.WriteLiteral(literal);
    return Task.CompletedTask;
  }

  public void Write(object obj = null)
  {
    this.ThrowIfNotInitialized();
    // Checked on every write, so a cancelled render stops at its next output.
    this._cancellationToken.ThrowIfCancellationRequested();
    // A null object adds nothing on either path.
    if (this.BufferEnabled)
      this._buffer.Append(obj);
    else
      this._destinationWriter.Write(obj);
  }

  public virtual Task WriteAsync(object obj = null)
  {
    this.Write(obj);
    return Task.CompletedTask;
  }

  public void BeginWriteAttribute(
    string name,
    string prefix,
    int prefixOffset,
    string suffix,
    int suffixOffset,
    int attributeValuesCount)
  {
    // Only the prefix is written now, for example ` class="`. The suffix, for example `"`, waits
    // for EndWriteAttribute.
    this._attributeSuffix = suffix;
    this.Write((object) prefix);
  }

  public virtual Task BeginWriteAttributeAsync(
    string name,
    string prefix,
    int prefixOffset,
    string suffix,
    int suffixOffset,
    int attributeValuesCount)
  {
    this.BeginWriteAttribute(name, prefix, prefixOffset, suffix, suffixOffset, attributeValuesCount);
    return Task.CompletedTask;
  }

  public void WriteAttributeValue(
    string prefix,
    int prefixOffset,
    object value,
    int valueOffset,
    int valueLength,
    bool isLiteral)
  {
    // Each value is written after its own prefix, such as the space between two class names.
    this.Write((object) prefix);
    this.Write(value);
  }

  public virtual Task WriteAttributeValueAsync(
    string prefix,
    int prefixOffset,
    object value,
    int valueOffset,
    int valueLength,
    bool isLiteral)
  {
    this.WriteAttributeValue(prefix, prefixOffset, value, valueOffset, valueLength, isLiteral);
    return Task.CompletedTask;
  }

  public void EndWriteAttribute()
  {
    this.Write((object) this._attributeSuffix);
    // Cleared so the suffix cannot be written twice.
    this._attributeSuffix = (string) null;
  }

  public virtual Task EndWriteAttributeAsync()
  {
    this.EndWriteAttribute();
    return Task.CompletedTask;
  }

  /// <summary>
  /// Disposing the writer flushes pending text; the destination stream stays open for the caller,
  /// since the writer was created with leaveOpen.
  /// </summary>
  public virtual void Dispose()
  {
    // The null check covers a template disposed before Init ever created the writer.
    this._destinationWriter?.Dispose();
    GC.SuppressFinalize((object) this);
  }

  private void ThrowIfNotInitialized()
  {
    if (!this._initialized)
      throw new RazorEngineException(Errors.RazorEngineTemplateNotInitialized);
  }
}
