using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility {
  public class StreamCopy {

    // Copies all data from the input stream to the output stream. Returns the number of bytes actually copied.    
    public static long Copy(Stream input, Stream output) {
      long bytesTotalWritten = 0;
      // 16kb, a nice size for default stream copying.
      byte[] buffer = new byte[16 * 1024];

      while (true) {
        int bytesRead = input.Read(buffer, 0, buffer.Length);
        if (bytesRead <= 0) {
          break;
        } else {
          bytesTotalWritten += bytesRead;  
        }
        output.Write(buffer, 0, bytesRead);
      }

      output.Flush();
      return bytesTotalWritten;
    }

    // Copies a specified number of bytes from one stream to another. If the desired number of bytes are not available, or another error occurs, returns false.
    public static bool Copy(Stream input, Stream output, long numBytes) {
      // The buffer is at most 16 KiB but shrinks for small counts. A count of 0 copies nothing and
      // returns true.
      int bufferSize = (int)Math.Min(numBytes, 16 * 1024);
      byte[] buffer = new byte[bufferSize];
      long remainingBytes = numBytes;

      while (remainingBytes > 0) {
        int copySize = (int)Math.Min((long)bufferSize, remainingBytes);

        // Chunks already written stay in output when a later read falls short.
        if (!StreamUtil.ReadAll(input, buffer, copySize)) {
          return false;
        }

        output.Write(buffer, 0, copySize);
        remainingBytes -= copySize;
      }

      output.Flush();
      return true;
    }

		// Copies a specified number of bytes from one stream to another, resolving the results via the passed-in callback
		public static void CopyAsync(Stream input, Stream output, long numBytes, Action<bool> onCompletion) {
		  if (numBytes == 0) {
				onCompletion(true);
				return;
			}

		  G2Debug.Assert(numBytes <= Int32.MaxValue);

			Byte[] buffer = new Byte[numBytes];
      int offset = 0;
      int bytesToRead = (int)numBytes;

      AsyncCallback readCallback = readAsyncResult => {
        try {
          int bytesRead = input.EndRead(readAsyncResult);

          if (bytesRead == 0 && bytesToRead != 0) {
            onCompletion(false);
          } else {
            if (bytesRead != bytesToRead) {
              offset += bytesRead;
              bytesToRead -= bytesRead;
              // AsyncState carries the read callback itself, so each partial read re-issues the
              // same callback for the remaining bytes.
              input.BeginRead(buffer, offset, bytesToRead, readAsyncResult.AsyncState as AsyncCallback, readAsyncResult.AsyncState);
              return;
            }

            AsyncCallback writeCallback = writeAsyncResult => {
              try {
                output.EndWrite(writeAsyncResult);
                onCompletion(true);
              } catch (IOException e) {
                Trace.TraceSink.TraceError("G2Utility", "Unhandled exception in CopyAsync : {0}", e.ToString());
                onCompletion(false);
              }
            };

            // Writes everything in one call only after all numBytes have been read.
            output.BeginWrite(buffer, 0, (int)numBytes, writeCallback, null);
          }
        } catch (IOException e) {
          Trace.TraceSink.TraceError("G2Utility", "Unhandled exception in CopyAsync : {0}", e.ToString());
          onCompletion(false);
        }
      };

		  input.BeginRead(buffer, 0, (int) numBytes, readCallback, readCallback);
		}
  }
}
