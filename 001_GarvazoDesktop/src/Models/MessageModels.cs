/*
 * Describes a message attachment and a reaction tally as plain data. From the attachment's name,
 * MIME type, size and length it derives the labels, icon and media-type flags that views bind to.
 */
using Newtonsoft.Json;

namespace Garvazo.Desktop.Models
{
    public class AttachmentDto
    {
        public string FileUrl { get; set; } = string.Empty; // Это относительный путь (/uploads/...)
        public string FileName { get; set; } = "";
        public long? FileSize { get; set; }
        public string MimeType { get; set; } = "";
        public string ThumbnailUrl { get; set; } = "";
    
        public float[] Waveform { get; set; } = Array.Empty<float>();
        public double Duration { get; set; }
    
        /// <summary>
        /// Empty when the server sent no size; otherwise scaled to B, KB, MB or GB.
        /// </summary>
        public string DisplaySize => FileSize.HasValue ? FormatFileSize(FileSize.Value) : "";
        public string DisplayDuration
        {
            get
            {
                if (Duration <= 0) return "";
                var span = TimeSpan.FromSeconds(Duration);
                // Hours appear only from one hour up: 75 seconds gives "1:15" and 3725 seconds
                // gives "1:02:05". Zero or negative durations give an empty string.
                return span.TotalHours >= 1 ? span.ToString(@"h\:mm\:ss") : span.ToString(@"m\:ss");
            }
        }
    
        // Логика иконок
        public string FileIcon { get {
            // Lower-casing lets ".PDF" match ".pdf"; a name without an extension gives an empty
            // string and falls to the paperclip.
            var ext = System.IO.Path.GetExtension(FileName)?.ToLower() ?? "";
            return ext switch
            {
                ".pdf" => "📄",
                ".doc" or ".docx" => "📝",
                ".xls" or ".xlsx" or ".csv" => "📊",
                ".ppt" or ".pptx" => "📽️",
                ".png" or ".jpg" or ".jpeg" or ".gif" or ".webp" => "🖼️",
                ".mp3" or ".wav" or ".ogg" or ".aac" or ".flac" => "🎵",
                ".mp4" or ".mkv" or ".avi" or ".mov" or ".webm" => "🎬",
                ".zip" or ".rar" or ".7z" or ".tar" => "📦",
                ".txt" or ".log" => "📃",
                _ => "📎"
            };
        } }

        // Помощники для определения типа контента
        public bool IsVideo => IsVideoByExtension || (MimeType ?? "").StartsWith("video/");
        /// <summary>
        /// Either the extension or an audio/ MIME prefix is enough, so a file with an unrecognised
        /// name but an audio MIME type still counts as audio.
        /// </summary>
        public bool IsAudio => IsAudioByExtension || (MimeType ?? "").StartsWith("audio/");
        /// <summary>
        /// A preview needs both a video and a non-empty thumbnail URL.
        /// </summary>
        public bool HasPreview => IsVideo && !string.IsNullOrEmpty(ThumbnailUrl);
    
        // Профессиональная проверка по расширению
        private bool IsVideoByExtension
        {
            get
            {
                var ext = System.IO.Path.GetExtension(FileName)?.ToLower();
                return ext == ".mp4" || ext == ".avi" || ext == ".mkv" || ext == ".webm" || ext == ".mov";
            }
        }
    
        private bool IsAudioByExtension
        {
            get
            {
                var ext = System.IO.Path.GetExtension(FileName)?.ToLower();
                return ext == ".mp3" || ext == ".wav" || ext == ".ogg" || ext == ".flac" || ext == ".aac" || ext == ".m4a";
            }
        }

        // Форматирование размера
        private static string FormatFileSize(long bytes)
        {
            string[] suffix = { "B", "KB", "MB", "GB" };
            int i = 0;
            double dblBytes = bytes;
            // Divides by 1024 until the value is under 1024 or the GB suffix is reached: 1536
            // bytes gives "1.5 KB", while 5 TB stays as "5120 GB".
            while (dblBytes >= 1024 && i < suffix.Length - 1)
            {
                dblBytes /= 1024;
                i++;
            }
            // Up to two decimals are kept, with the decimal separator of the current culture.
            return $"{dblBytes:0.##} {suffix[i]}";
        }
    }

    public class MessageReactionDto
    {
        public int Count { get; set; }
        public string Reaction { get; set; } = "";
    }
}
