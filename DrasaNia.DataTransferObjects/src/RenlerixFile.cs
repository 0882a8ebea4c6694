/*
 * Pairs a stream with its int length and MIME type string.
 */
using System.IO;

namespace DrasaNia.DataTransferObjects {
  public class RenlerixFile {

    public Stream FileStream;
    public int FileLength;
    public string MimeType;
  }
}
