/*
 * One library video: its title, link and date, shown by the video pages.
 */
namespace Priratro.Models;

public class Video
{
    public string? Titulo { get; set; }

    public string? Url { get; set; }

    public DateTime Data { get; set; }
}
