/*
 * Exposes a sequence of byte arrays, produced asynchronously, as a forward-only, read-only stream.
 * Each read first drains bytes left over from the previous chunk, then pulls further chunks until
 * the caller's count is filled or the sequence ends. Any chunk larger than what is still needed
 * has its tail kept for the next read. The synchronous Read blocks on ReadAsync through the
 * injected runner.
 */
namespace SelviZa.Stelvio.Core.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Utils;

    public class AsyncEnumeratorToStreamReaderAdapter : Stream
    {
        private readonly IAsyncEnumerator<byte[]> _enumerator;
        private readonly IRunTasksSynchronously _syncRunner;
        
        /// <summary>
        /// Unread tail of the last chunk pulled; it is null until a chunk first exceeds what a read
        /// asked for.
        /// </summary>
        private ArraySegment<byte>? _carryOverSegment;

        public AsyncEnumeratorToStreamReaderAdapter(IRunTasksSynchronously syncRunner, IAsyncEnumerator<byte[]> enumerator)
        {
            _syncRunner = syncRunner ?? throw new ArgumentNullException(nameof(syncRunner));
            _enumerator = enumerator ?? throw new ArgumentNullException(nameof(enumerator));
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => throw new NotSupportedException("Stream does not support seeking");

        public override long Position
        {
            get => throw new NotSupportedException("Stream does not support seeking");
            set => throw new NotSupportedException("Stream does not support seeking");
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Blocks the calling thread on the async read through the injected runner, with no
            // cancellation.
            return _syncRunner.Run(async () =>
            {
                return await ReadAsync(buffer, offset, count, CancellationToken.None);
            });
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            var bytesRead = 0;
            if (count == 0)
                return bytesRead; // i.e. nothing to be done

            var carryOverReadTotal = 0;
            if (_carryOverSegment.HasValue)
            {
                // A segment exhausted by an earlier read has Count 0 and is skipped.
                if (_carryOverSegment.Value.Count > 0)
                {
                    carryOverReadTotal = Math.Min(count, _carryOverSegment.Value.Count);
                    Buffer.BlockCopy(_carryOverSegment.Value.Array, _carryOverSegment.Value.Offset, buffer, offset, carryOverReadTotal);
                    _carryOverSegment = new ArraySegment<byte>(_carryOverSegment.Value.Array, _carryOverSegment.Value.Offset + carryOverReadTotal, _carryOverSegment.Value.Count - carryOverReadTotal);
                    bytesRead = carryOverReadTotal;
                }
            }

            if (bytesRead < count)
            {
                // Example: count 10 with 4 carried bytes copies those 4, leaving 6. A next chunk
                // of 8 bytes copies 6 more (bytesRead 10), keeps its last 2 at offset 6 as the new
                // carry-over, and leftToRead drops to 0, ending the loop.
                var leftToRead = count - carryOverReadTotal;
                while (leftToRead > 0 && await _enumerator.MoveNextAsync())
                {
                    var segment = new ArraySegment<byte>(_enumerator.Current);
                    Buffer.BlockCopy(segment.Array, 0, buffer, offset + bytesRead, Math.Min(leftToRead, segment.Array.Length));
                    bytesRead += Math.Min(leftToRead, segment.Array.Length);

                    var carryOverLeft = Math.Max(0, segment.Array.Length - leftToRead);
                    if (carryOverLeft > 0)
                    {
                        _carryOverSegment = new ArraySegment<byte>(segment.Array, leftToRead, carryOverLeft);
                    }

                    leftToRead = Math.Max(0, leftToRead - segment.Array.Length);
                }
            }

            // Fewer bytes than requested means the sequence ended, and 0 is returned once the
            // carry-over and the sequence are both exhausted, which stream readers treat as end of
            // stream.
            return bytesRead;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("Seek is not supported.");
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("SetLength is not supported.");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("Write is not supported.");
        }
    }
}
