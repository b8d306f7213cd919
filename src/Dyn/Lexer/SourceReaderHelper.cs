/*
 * Buffers a TextReader in chunks of 1024 characters and exposes one character at a time through
 * Current, tracking the absolute position, a zero-based line count and the offset of the last line
 * break. TryNext advances the cursor and refills the buffer when the filled part is used up; once
 * the reader returns nothing, the cursor moves past max and Current stays '\0'. CreateSpan turns
 * that state into the location of the current character.
 */
using System.IO;
using Dyn;

namespace Dyn.Lexer
{
    internal sealed class SourceReaderHelper
    {
        private readonly TextReader reader;
        private readonly string fileName;
        private const int BUFFER = 1024;

        /// <summary>
        /// Reused for every refill; only the first max entries are valid.
        /// </summary>
        private char[] buffer = new char[BUFFER];
        /// <summary>
        /// Absolute input offset of buffer[0].
        /// </summary>
        private int streamBufferStart = 0;
        /// <summary>
        /// Index of the next character to read, so Current sits at bufferCursorPosition - 1.
        /// </summary>
        private int bufferCursorPosition = 0;
        private int lineCount = 0;
        /// <summary>
        /// Absolute offset of the character just after the last '\n'; columns are measured from it.
        /// </summary>
        private int lastLinebreakPosition = 0;
        private int max = 0;

        /// <summary>
        /// The character most recently read; '\0' before the first read and after the end.
        /// </summary>
        public char Current = '\0';

        public SourceReaderHelper(string fileName, TextReader reader)
        {
            Guard.EnsureNotNull("fileName", fileName);
            Guard.EnsureNotNull("reader", reader);

            this.reader = reader;
            this.fileName = fileName;
        }

        public string FileName { get { return fileName; } }

        /// <summary>
        /// True only until the first character has been read.
        /// </summary>
        public bool BeforeContent { get { return streamBufferStart + bufferCursorPosition == 0; } }
        public bool AtContent { get { return bufferCursorPosition <= max; } }
        /// <summary>
        /// Becomes true only when a refill finds no more input and pushes the cursor one past max.
        /// </summary>
        public bool AfterContent { get { return bufferCursorPosition > max; } }

        /// <summary>
        /// Location of Current with zero length. For "a\nb" with Current on 'b', position is 2,
        /// line is 1 and column is 2 - 2 = 0.
        /// </summary>
        public Span CreateSpan()
        {
            // Before any read there is no current character, so the origin is returned instead of
            // position -1.
            if (bufferCursorPosition == 0 && streamBufferStart == 0)
            {
                return new Span(FileName, 0, 0, 0, 0);
            }

            var position = streamBufferStart + bufferCursorPosition - 1;
            return new Span(FileName, position, lineCount, position - lastLinebreakPosition, 0);
        }

        public bool TryNext()
        {
            // Keeps returning false after the end without calling the reader again.
            if (bufferCursorPosition > max)
            {
                Current = '\0';
                return false;
            }

            // The line count moves when stepping past a newline, so the '\n' itself still belongs
            // to the line it ends.
            if (Current == '\n')
            {
                lineCount++;
                // Taken before any refill, so a '\n' at the end of a chunk still records the
                // absolute offset of the next character.
                lastLinebreakPosition = bufferCursorPosition + streamBufferStart;
            }

            if (bufferCursorPosition == max)
            {
                var count = reader.Read(buffer, 0, buffer.Length);
                if (count <= 0)
                {
                    // Pushing the cursor past max makes AfterContent true and the check above
                    // short-circuit later calls.
                    bufferCursorPosition++;
                    Current = '\0';
                    return false;
                }

                // Adds the length of the chunk just consumed: the first fill adds 0, the second
                // adds 1024.
                streamBufferStart += max;
                bufferCursorPosition = 0;
                max = count;
            }

            Current = buffer[bufferCursorPosition++];
            return true;
        }
    }
}
