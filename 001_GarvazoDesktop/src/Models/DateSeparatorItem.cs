/*
 * Builds the day header placed between chat messages, turning a date into Russian text relative to
 * today. It exposes the same property names as ChatMessage with fixed values, so the shared XAML
 * template binds without errors and finds no reply, media, status or reactions.
 */
using System.Globalization;

namespace Garvazo.Desktop.Models;

public class DateSeparatorItem
{
    public DateTime Date { get; set; }
    public string DisplayText { get; set; }
    
    // Эти свойства нужны для совместимости с ChatMessage в XAML, но возвращают дефолты
    public bool IsOwn => true;
    public string Content => DisplayText;
    public string SenderName => "";
    public bool IsReply => false;
    public bool HasImage => false;
    public bool HasVideo => false;
    public bool HasAudio => false;
    public bool HasDocument => false;
    public bool HasAttachment => false;
    public bool IsEdited => false;
    public bool HasReactions => false;
    public string DisplayTime => ""; // Время не отображаем для разделителя
    public string StatusIcon => "";
    public string StatusColor => "#888888";
    public string ReplyToSenderName => "";
    public string ReplyToContent => "";
    public string FirstAttachmentFileName => "";
    public string FirstAttachmentSize => "";
    public string FirstAttachmentDuration => "";
    public string FirstAttachmentIcon => "";
    public string? FirstAttachmentThumbnail => null;
    public object? ImageSource => null;
    public object? SenderAvatarImage => null;
    public List<object> Reactions => new List<object>();
    
    public DateSeparatorItem(DateTime date)
    {
        // Time of day is dropped, so Date holds midnight of that day.
        Date = date.Date;
        DisplayText = FormatDate(date);
    }
    
    private static string FormatDate(DateTime date)
    {
        var today = DateTime.Today;
        // The ru-RU culture yields Russian month and weekday names whatever the machine's locale
        // is.
        var culture = new CultureInfo("ru-RU");
        
        // Checks run newest first: today, yesterday, then the last six days, with anything older
        // falling through to the form with a year. With today as 18 March, the 12th gets a weekday
        // name and the 11th gets the year. Dates after today also pass the weekday check.
        if (date.Date == today)
            // "Сегодня, 18 марта"
            return $"Сегодня, {date.ToString("d MMMM", culture)}";
        if (date.Date == today.AddDays(-1))
            // "Вчера, 17 марта"
            return $"Вчера, {date.ToString("d MMMM", culture)}";
        if (date.Date > today.AddDays(-7))
            // "На этой неделе: Понедельник, 15 марта"
            return $"{Capitalize(date.ToString("dddd", culture))}, {date.ToString("d MMMM", culture)}";
        
        // "13 марта 2026"
        return date.ToString("d MMMM yyyy", culture);
    }
    
    private static string Capitalize(string s)
    {
        if (string.IsNullOrEmpty(s)) return s;
        // Only the first character is upper-cased, using the current culture; the rest of the name
        // is kept as is.
        return char.ToUpper(s[0]) + s.Substring(1);
    }
}
