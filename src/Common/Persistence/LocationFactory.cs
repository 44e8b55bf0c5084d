/*
 * Hands out XmlReaders and XmlWriters over one of three targets: a file name, a caller's stream,
 * or a caller's TextReader and TextWriter pair. Each Create call builds a new reader or writer,
 * and every writer indents its output. Only the file location's writer closes what it writes to.
 * The stream and text locations leave the caller's objects open, so the caller keeps ownership of
 * them.
 */
using System.IO;
using System.Xml;

namespace RalnoTo.Common.Persistence
{
    /// <summary>
    /// Where a persister writes to or reads from.
    /// </summary>
    public interface ILocation
    {
        XmlReader CreateReader();
        XmlWriter CreateWriter();
    }

    public static class LocationFactory
    {
        public static ILocation GetFileLocation(string fileName)
        {
            return new FileLocation(fileName);
        }

        public static ILocation GetStreamLocation(Stream stream)
        {
            return new StreamLocation(stream);
        }

        public static ILocation GetTextLocation(TextReader reader, TextWriter writer)
        {
            return new TextLocation(reader, writer);
        }

        /// <summary>
        /// closeOutput decides whether disposing the writer also closes the underlying stream or
        /// text writer; it is true only for the file location, which opens the file itself.
        /// </summary>
        private static XmlWriterSettings WriterSettings(bool closeOutput)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.CloseOutput = closeOutput;
            return settings;
        }

        private class FileLocation : ILocation
        {
            private string _fileName;

            public FileLocation(string fileName)
            {
                _fileName = fileName;
            }

            public XmlReader CreateReader()
            {
                return XmlReader.Create(_fileName);
            }

            public XmlWriter CreateWriter()
            {
                // Creating a writer for an existing file overwrites that file.
                return XmlWriter.Create(_fileName, WriterSettings(true));
            }
        }

        private class StreamLocation : ILocation
        {
            private Stream _stream;

            public StreamLocation(Stream stream)
            {
                _stream = stream;
            }

            public XmlReader CreateReader()
            {
                // Reading starts at the stream's current position, so a stream that was just
                // written must be rewound by the caller before it is read.
                return XmlReader.Create(_stream, new XmlReaderSettings { CloseInput = false });
            }

            public XmlWriter CreateWriter()
            {
                return XmlWriter.Create(_stream, WriterSettings(false));
            }
        }

        private class TextLocation : ILocation
        {
            private TextReader _reader;
            private TextWriter _writer;

            public TextLocation(TextReader reader, TextWriter writer)
            {
                _reader = reader;
                _writer = writer;
            }

            public XmlReader CreateReader()
            {
                // The text reader and writer belong to the caller, and the writer is created with
                // CloseOutput false.
                return XmlReader.Create(_reader);
            }

            public XmlWriter CreateWriter()
            {
                return XmlWriter.Create(_writer, WriterSettings(false));
            }
        }
    }
}
