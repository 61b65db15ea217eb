/*
 * Json.NET link whose Display falls back to Url when the display text is null or empty.
 */
using Newtonsoft.Json;

public class TextLink {
  [JsonProperty("url")]
  public readonly string Url;

  [JsonProperty("display")]
  private readonly string _display;

  public string Display {
    get { return !string.IsNullOrEmpty(_display) ? _display : Url; }
  }
}
