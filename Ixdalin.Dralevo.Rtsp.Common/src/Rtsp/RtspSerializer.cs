/*
 * Converts RTSP messages between their text form and Message objects. Deserialize splits the text
 * at the blank line and parses the first line according to the requested message type. Each header
 * line is matched to a Header property through RtspNameMapping and its value is converted by
 * StringToTypeConverters or Convert.ChangeType. The body is built from Content-Type, and the three
 * parts go to the message type's first public constructor. Serialize reverses the path: first
 * line, CSeq, every non-null header property, a blank line, then the body, with
 * TypeToStringConverters formatting the special types. All failures surface as RtspException, and
 * Logger, when set, only hears about unknown header keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Ixdalin.Dralevo.Rtsp.Common.Attributes;
using Ixdalin.Dralevo.Rtsp.Common.Base;
using Ixdalin.Dralevo.Rtsp.Common.Exceptions;
using Ixdalin.Dralevo.Rtsp.Common.Extensions;
using Ixdalin.Dralevo.Rtsp.Common.Requests;
using Ixdalin.Dralevo.Rtsp.Common.Responses;
using Ixdalin.Dralevo.RtspMetadataServer;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.Rtsp.Common.Rtsp
{
   public static class RtspSerializer
   {
      /// <summary>
      /// Maps each wire header name to its Header property, so parsing can find a property by key.
      /// Static fields initialize in text order, so this map is built before any parse runs.
      /// </summary>
      private static readonly Dictionary<string, PropertyInfo> RtspNameMapping = FillRtspNameMapping();

      /// <summary>
      /// Types whose header text needs custom parsing; any other property type falls back to
      /// Convert.ChangeType. The first-line types are absent because ParseFirstLine handles them
      /// directly.
      /// </summary>
      private static readonly Dictionary<Type, Converter<string, object>> StringToTypeConverters =
         new Dictionary<Type, Converter<string, object>>
         {
            [typeof(bool)] = s => ParseBoolean(s),
            [typeof(TimeRange)] = s => ParseRange(s),
            [typeof(Session)] = s => ParseSession(s),
            [typeof(Transport)] = s => ParseTransport(s),
            [typeof(DigestAuthorizationRequest)] = s => ParseDigestAuthorizationRequest(s),
            [typeof(DigestWwwAuthenticateResponse)] = s => ParseDigestWwwAuthenticateResponse(s)
         };

      /// <summary>
      /// Types with custom text output. RequestLine and StatusLine are included because
      /// StringifyFirstLine looks up the first line's runtime type here.
      /// </summary>
      private static readonly Dictionary<Type, Converter<object, string>> TypeToStringConverters =
         new Dictionary<Type, Converter<object, string>>
         {
            [typeof(bool)] = t => StringifyBoolean((bool) t),
            [typeof(TimeRange)] = t => StringifyRange((TimeRange) t),
            [typeof(RequestLine)] = t => StringifyRequestLine((RequestLine) t),
            [typeof(Session)] = t => StringifySession((Session) t),
            [typeof(StatusLine)] = t => StringifyStatusLine((StatusLine) t),
            [typeof(Transport)] = t => StringifyTransport((Transport) t),
            [typeof(DigestAuthorizationRequest)] = t => StringifyDigestAuthorizationRequest((DigestAuthorizationRequest) t),
            [typeof(DigestWwwAuthenticateResponse)] = t => StringifyDigestWwwAuthenticateResponse((DigestWwwAuthenticateResponse) t)
         };

      private const string KeyValueSeparator = ": ";
      private const string LineSeparator = "\r\n";

      /// <summary>
      /// Optional; when null, unknown header lines are skipped without any record.
      /// </summary>
      public static ILogger Logger { get; set; }

      /// <summary>
      /// Uses each Header property's RtspPropertyName attribute, or the property name when there is
      /// none. Add throws on a duplicate name, which would fail the static initialization of the
      /// whole class.
      /// </summary>
      private static Dictionary<string, PropertyInfo> FillRtspNameMapping()
      {
         var rtspNameMapping = new Dictionary<string, PropertyInfo>();
         foreach (var property in typeof(Header).GetProperties())
         {
            var rtspPropertyName = GetRtspPropertyNameOrDefault(property);

            rtspNameMapping.Add(rtspPropertyName, property);
         }

         return rtspNameMapping;
      }

      /// <summary>
      /// T must be Request, Response or one of their subclasses, and its first public constructor
      /// must accept (FirstLine, Header, Body) in that order.
      /// </summary>
      public static T Deserialize<T>(string rtspString) where T : Message
      {
         if (rtspString == null)
            throw new RtspException("rtspString cannot be null");

         var splitOnMessages = rtspString.Split(new[] { "\r\n\r\n" }, StringSplitOptions.None);

         var headerString = splitOnMessages[0];
         if (string.IsNullOrWhiteSpace(headerString))
            throw new RtspException("Rtsp message cannot be empty");

         var bodyString = splitOnMessages.Length == 2 ? splitOnMessages[1] : "";

         // Removing empty entries skips stray blank lines. Because the header text was checked to
         // be non-blank, headerLines[0] always exists.
         var headerLines = headerString.Split(new[] { LineSeparator }, StringSplitOptions.RemoveEmptyEntries);

         var firstLine = ParseFirstLine<T>(headerLines[0]);
         var header = ParseHeader(headerLines.Skip(1));
         var body = ParseBody(header, bodyString);

         return (T) typeof(T).GetConstructors().First().Invoke(new object[] { firstLine, header, body });
      }

      /// <summary>
      /// A plain Request accepts any method. A Request subclass also requires the parsed method to
      /// map back to that exact type through ToRequestType. Responses parse a status line without
      /// checking the code against the subclass.
      /// </summary>
      private static FirstLine ParseFirstLine<T>(string line)
      {
         if (typeof(T) == typeof(Request))
            return ParseRequestLine(line);

         if (typeof(T).IsSubclassOf(typeof(Request)))
         {
            var requestLine = ParseRequestLine(line);
            if (requestLine.Method.ToRequestType() != typeof(T))
               throw new RtspException($"Method {requestLine.Method} does not match type {nameof(T)}");

            return requestLine;
         }

         if (typeof(T) == typeof(Response) ||
             typeof(T).IsSubclassOf(typeof(Response)))
            return ParseStatusLine(line);

         throw new RtspException($"Type {typeof(T)} is not supported");
      }

      private static Header ParseHeader(IEnumerable<string> lines)
      {
         // uint.MaxValue marks CSeq as unset, so a missing CSeq line is detected after the loop.
         // An explicit CSeq of 4294967295 is treated the same as a missing one.
         var header = new Header(uint.MaxValue);

         foreach (var line in lines)
         {
            // Split on: <HeaderKey>: <HeaderValue>
            var kvPair = line.Split(new[] { KeyValueSeparator }, StringSplitOptions.None);
            // The separator is colon plus space, so "CSeq:5" (no space) and a value that itself
            // contains ": " both fail here.
            if (kvPair.Length != 2)
               throw new RtspException("Header not properly defined: " + line);

            var key = kvPair[0];
            var stringValue = kvPair[1];

            // The lookup is case-sensitive. A repeated key overwrites the earlier value. Unknown
            // keys are logged and ignored rather than rejected.
            if (RtspNameMapping.TryGetValue(key, out var targetProperty))
            {
               var value = ParseHeaderField(stringValue, targetProperty.PropertyType);
               targetProperty.SetValue(header, value);
            }
            else
            {
               Logger?.RtspSerializerUnexpectedHeader(line);
            }
         }

         if (header.CSeq == uint.MaxValue)
            throw new RtspException("CSeq value missing");

         return header;
      }

      /// <summary>
      /// An empty body is allowed only when Content-Length is absent or 0. A non-empty body needs
      /// both Content-Type and Content-Length. The length is compared in characters, so a body
      /// "v=0\r\n" needs Content-Length 5.
      /// </summary>
      private static Body ParseBody(Header header, string bodyString)
      {
         if (string.IsNullOrEmpty(bodyString))
         {
            if (header.ContentLength.HasValue && header.ContentLength > 0)
               throw new RtspException("Content-Length greater than 0 provided with empty body");

            return null;
         }

         if (header.ContentType == null || !header.ContentLength.HasValue)
            throw new RtspException("Body provided without Content-Type or Content-Length specified");

         if (header.ContentLength != bodyString.Length)
            throw new RtspException($"Body length {bodyString.Length} does not match Content-Length {header.ContentLength}");

         // The content type must match exactly; a parameter such as "; charset=utf-8" makes it
         // unsupported.
         switch (header.ContentType)
         {
            case "application/sdp":
               return new SessionDescription(bodyString);
            case "text/parameters":
               return new ParameterSetter(bodyString);
            default:
               throw new RtspException("Content-Type not supported");
         }
      }

      private static RequestLine ParseRequestLine(string requestLine)
      {
         var split = requestLine.Split(' ');
         if (split.Length != 3)
            throw new RtspException("Request line requires three parts");
         try
         {
            var method = GetEnumFromRtspPropertyName<RtspMethod>(split[0]);
            var uri = new Uri(split[1]);
            var version = GetEnumFromRtspPropertyName<RtspVersion>(split[2]);

            if (method == RtspMethod.Unknown)
               throw new RtspException("Method should not be unknown");

            return new RequestLine(method, uri, version);
         }
         catch (UriFormatException exception)
         {
            throw new RtspException("Cannot convert " + split[1] + " to an uri", exception);
         }
      }

      /// <summary>
      /// Only the version and code are read, so a reason phrase of any length, or none, is
      /// accepted. The code text such as "200" is resolved by GetEnumFromRtspPropertyName.
      /// </summary>
      private static StatusLine ParseStatusLine(string responseLine)
      {
         var split = responseLine.Split(' ');
         if (split.Length < 2)
            throw new RtspException("Status line requires at least two parts");

         var version = GetEnumFromRtspPropertyName<RtspVersion>(split[0]);
         var statusCode = GetEnumFromRtspPropertyName<StatusCode>(split[1]);

         if (statusCode == StatusCode.Unknown)
            throw new RtspException("Status should not be unknown");

         return new StatusLine(version, statusCode);
      }

      /// <summary>
      /// Nullable property types are unwrapped first, so an int? header parses as int. Overflow,
      /// format and range errors are wrapped in RtspException, including a failed double.Parse
      /// inside ParseSession or byte.Parse inside ParseTransport. Any other exception propagates
      /// unchanged.
      /// </summary>
      private static object ParseHeaderField(string value, Type type)
      {
         var underlyingType = Nullable.GetUnderlyingType(type);
         if (underlyingType != null)
            type = underlyingType;

         var succeeded = StringToTypeConverters.TryGetValue(type, out var converter);

         try
         {
            return succeeded ? converter(value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
         }
         catch (Exception e) when (e is OverflowException || e is FormatException || e is ArgumentOutOfRangeException)
         {
            throw new RtspException($"Value {value} cannot be converted to type {type}", e);
         }
      }

      /// <summary>
      /// The end part may be empty. Example: "npt=0-" gives specifier "npt", begin "0" and a null
      /// end. Text with no match leaves the specifier empty and ends in the "Unexpected specifier"
      /// exception.
      /// </summary>
      private static TimeRange ParseRange(string str)
      {
         var regex = new Regex(@"(clock|npt)=(\S+)-(\S*)");
         var match = regex.Match(str);

         var specifier = match.Groups[1].Value;
         var begin = match.Groups[2].Value;
         var end = match.Groups[3].Value;

         DateTime start;
         DateTime? endUtc;

         if (specifier == "clock")
         {
            start = begin.ToDateTimeFromClock();
            endUtc = end.Length > 0 ? end.ToDateTimeFromClock() : (DateTime?)null;
         }
         else if (specifier == "npt")
         {
            start = begin.ToDateTimeFromNpt();
            endUtc = end.Length > 0 ? end.ToDateTimeFromNpt() : (DateTime?)null;
         }
         else
         {
            throw new RtspException("Unexpected specifier " + specifier);
         }

         return new TimeRange(start, endUtc);
      }

      /// <summary>
      /// Only lowercase "yes" and "no" are accepted.
      /// </summary>
      private static bool ParseBoolean(string str)
      {
         switch (str)
         {
            case "yes":
               return true;
            case "no":
               return false;
            default:
               throw new RtspException("Could not parse " + str + " as bool");
         }
      }

      /// <summary>
      /// Example: "abc;timeout=60" gives id "abc" and a 60-second timeout. The first eight
      /// characters of the second segment are skipped as the "timeout=" prefix without being
      /// checked, and segments after the second are ignored.
      /// </summary>
      private static Session ParseSession(string str)
      {
         var split = str.Split(';');
         var id = split[0];
         
         TimeSpan? timeout = null;
         if (split.Length > 1)
         {
            var timeoutStr = split[1].Substring("timeout=".Length);
            var seconds = double.Parse(timeoutStr, CultureInfo.InvariantCulture);
            timeout = TimeSpan.FromSeconds(seconds);
         }

         return new Session(id, timeout);
      }

      /// <summary>
      /// Example: "RTP/AVP/TCP;unicast;interleaved=0-1" gives delivery "unicast" and channels 0 and
      /// 1. Channels are bytes, so 256 overflows. Any other parameter is rejected, and the
      /// interleaved parameter is mandatory.
      /// </summary>
      private static Transport ParseTransport(string str)
      {
         var split = str.Split(';');
         var specifier = split[0];

         var delivery = "";
         var start = byte.MaxValue;
         var end = byte.MaxValue;
         var interleaved = false;

         foreach (var param in split.Skip(1))
         {
            if (param == "unicast" || param == "multicast")
            {
               delivery = param;
            }
            else if (param.StartsWith("interleaved=", StringComparison.InvariantCulture))
            {
               var values = param.Substring("interleaved=".Length).Split('-');
               start = byte.Parse(values[0], CultureInfo.InvariantCulture);
               end = byte.Parse(values[1], CultureInfo.InvariantCulture);
               interleaved = true;
            }
            else
            {
               throw new RtspException("Unexpected transport parameter " + param);
            }
         }

         if (!interleaved)
            throw new RtspException("Transport missing interleaved parameter");

         return new Transport(specifier, delivery, start, end);
      }

      /// <summary>
      /// The first seven characters are dropped as the scheme without being checked, and the rest
      /// is split on commas. Unknown keys and pieces without '=' are ignored. The call fails only
      /// when no known parameter is found at all.
      /// </summary>
      private static DigestAuthorizationRequest ParseDigestAuthorizationRequest(string str)
      {
         var username = "";
         var realm = "";
         var nonce = "";
         var uri = "";
         var qop = "";
         var cnonce = "";
         var response = "";
         var nc = "";
         var opaque = "";

         var split = str.Substring("DIGEST ".Length).Split(',');
         char[] trimChars = {' ', '"'};

         foreach (var parameter in split)
         {
            // Splitting at most into two parts keeps any '=' inside a value intact.
            var kvPair = parameter.Trim().Split(new[] { '=' }, 2);
            if (kvPair.Length != 2)
               continue;

            switch (kvPair[0])
            {
               case "username":
                  username = kvPair[1].Trim(trimChars);
                  break;
               case "realm":
                  realm = kvPair[1].Trim(trimChars);
                  break;
               case "nonce":
                  nonce = kvPair[1].Trim(trimChars);
                  break;
               case "uri":
                  uri = kvPair[1].Trim(trimChars);
                  break;
               case "qop":
                  qop = kvPair[1].Trim(trimChars);
                  break;
               case "cnonce":
                  cnonce = kvPair[1].Trim(trimChars);
                  break;
               case "response":
                  response = kvPair[1].Trim(trimChars);
                  break;
               case "nc":
                  nc = kvPair[1].Trim(trimChars);
                  break;
               case "opaque":
                  opaque = kvPair[1].Trim(trimChars);
                  break;
            }
         }

         if (string.IsNullOrEmpty(username) && string.IsNullOrEmpty(realm) &&
             string.IsNullOrEmpty(nonce) && string.IsNullOrEmpty(uri) &&
             string.IsNullOrEmpty(qop) && string.IsNullOrEmpty(cnonce) &&
             string.IsNullOrEmpty(response) && string.IsNullOrEmpty(nc) &&
             string.IsNullOrEmpty(opaque))
            throw new RtspException("Authorization missing parameters");

         try
         {
            // nc is parsed as hexadecimal, so a missing nc gives an empty string and fails with
            // FormatException, reported as RtspException.
            return new DigestAuthorizationRequest(username, realm, nonce, uri, qop, uint.Parse(nc, NumberStyles.HexNumber, CultureInfo.InvariantCulture), cnonce, response, opaque);
         }
         catch (Exception e) when (
            e is ArgumentNullException ||
            e is OverflowException ||
            e is FormatException)
         {
            throw new RtspException("Authorization parameters could not be parsed");
         }
      }

      /// <summary>
      /// Reads only realm, nonce, qop and opaque; all other keys are ignored. At least one of these
      /// four must be non-empty.
      /// </summary>
      private static DigestWwwAuthenticateResponse ParseDigestWwwAuthenticateResponse(string str)
      {
         var realm = "";
         var nonce = "";
         var qualityOfProtection = "";
         var opaque = "";

         var split = str.Substring("DIGEST ".Length).Split(',');
         char[] trimChars = {' ', '"'};

         foreach (var parameter in split)
         {
            var kvPair = parameter.Trim().Split(new[] { '=' }, 2);
            if (kvPair.Length != 2)
               continue;

            switch (kvPair[0])
            {
               case "realm":
                  realm = kvPair[1].Trim(trimChars);
                  break;
               case "nonce":
                  nonce = kvPair[1].Trim(trimChars);
                  break;
               case "qop":
                  qualityOfProtection = kvPair[1].Trim(trimChars);
                  break;
               case "opaque":
                  opaque = kvPair[1].Trim(trimChars);
                  break;
            }
         }

         if (string.IsNullOrEmpty(realm) && string.IsNullOrEmpty(nonce) &&
             string.IsNullOrEmpty(qualityOfProtection) && string.IsNullOrEmpty(opaque))
            throw new RtspException("WWW-Authenticate missing parameters");

         try
         {
            return new DigestWwwAuthenticateResponse(realm, qualityOfProtection, nonce, opaque);
         }
         catch (Exception e) when (
            e is ArgumentNullException ||
            e is OverflowException ||
            e is FormatException)
         {
            throw new RtspException("WWW-Authenticate parameters could not be parsed");
         }
      }

      /// <summary>
      /// First looks for an enum field whose RtspPropertyName equals the text; otherwise the text
      /// itself is used as the field name. Enum.TryParse also accepts numeric text, so "200"
      /// resolves when a member has that value. IsDefined then rejects numbers with no member, such
      /// as "999".
      /// </summary>
      private static T GetEnumFromRtspPropertyName<T>(string propertyName)
         where T : struct, Enum
      {
         var field = typeof(T).GetFields().FirstOrDefault(f =>
         {
            var att = f.GetCustomAttribute<RtspPropertyNameAttribute>();
            return att != null && att.Name == propertyName;
         });

         var fieldName = field == null ? propertyName : field.Name;

         if (Enum.TryParse<T>(fieldName, out var value) && Enum.IsDefined(typeof(T), value))
            return value;

         throw new RtspException("Value " + propertyName + " cannot be converted to T");
      }

      /// <summary>
      /// Used when building RtspNameMapping, so parsed keys match the names that StringifyProperty
      /// writes.
      /// </summary>
      private static string GetRtspPropertyNameOrDefault(PropertyInfo property)
      {
         var att = property.GetCustomAttribute<RtspPropertyNameAttribute>();
         return att != null ? att.Name : property.Name;
      }

      /// <summary>
      /// Produces first line + CRLF, each header line + CRLF, then CRLF + body. A message without a
      /// body therefore ends in an empty line. Content-Length is written as stored in the header,
      /// not computed from the body.
      /// </summary>
      public static string Serialize<T>(T message) where T : Message
      {
         if (message == null)
            throw new RtspException("message cannot be null");

         var result = new StringBuilder();

         result.Append(StringifyFirstLine(message.FirstLine)).Append(LineSeparator);
         result.Append(StringifyHeader(message.Header));
         result.Append(StringifyBody(message.Body));

         return result.ToString();
      }

      private static string StringifyFirstLine(FirstLine firstLine)
      {
         // The lookup uses the exact runtime type, so only RequestLine and StatusLine instances
         // are accepted.
         if (TypeToStringConverters.TryGetValue(firstLine.GetType(), out var converter))
         {
            return converter(firstLine);
         }

         throw new RtspException($"Type {firstLine.GetType()} is not supported");
      }

      private static string StringifyHeader(Header header)
      {
         var result = new StringBuilder();

         // CSeq is always written first, even when it holds the uint.MaxValue sentinel. The
         // remaining properties follow in reflection order, and null values are skipped, so
         // non-nullable value-type properties are always written.
         result.Append(StringifyProperty(typeof(Header).GetProperty("CSeq"), header.CSeq)).Append(LineSeparator);
         foreach (var property in typeof(Header).GetProperties()
            .Where(p => p.Name != "CSeq"))
         {
            var value = property.GetValue(header);
            if (value == null) continue;

            result.Append(StringifyProperty(property, value)).Append(LineSeparator);
         }

         return result.ToString();
      }

      /// <summary>
      /// The CRLF returned for a null body is the blank line that closes the header block.
      /// </summary>
      private static string StringifyBody(Body body)
      {
         if (body == null)
            return LineSeparator;

         return LineSeparator + body.Content;
      }

      /// <summary>
      /// Gives "METHOD uri VERSION", using the attribute names of the two enums where they exist.
      /// </summary>
      private static string StringifyRequestLine(RequestLine line)
      {
         if (line.Method == RtspMethod.Unknown)
            throw new RtspException("Method has to be a valid value");

         var method = GetRtspPropertyNameFromEnum(line.Method);
         var uri = line.Uri.ToString();
         var version = GetRtspPropertyNameFromEnum(line.Version);

         return method + " " + uri + " " + version;
      }

      /// <summary>
      /// Writes the numeric code followed by the member's attribute name as the reason phrase, so a
      /// member with value 200 named "OK" gives "&lt;version&gt; 200 OK".
      /// </summary>
      private static string StringifyStatusLine(StatusLine line)
      {
         if (line.StatusCode == StatusCode.Unknown)
            throw new RtspException("StatusCode has to be a valid value");

         var version = GetRtspPropertyNameFromEnum(line.Version);
         var code = (int)line.StatusCode;

         var status = GetRtspPropertyNameFromEnum(line.StatusCode);

         return version + " " + code + " " + status;
      }

      /// <summary>
      /// Nullable types are unwrapped so the lookup finds converters such as the bool one. Example:
      /// a bool? true becomes "&lt;name&gt;: yes". Other values use invariant formatting.
      /// </summary>
      private static string StringifyProperty(PropertyInfo property, object value)
      {
         var name = GetRtspPropertyNameFromProperty(property);
         var type = property.PropertyType;
         var underlyingType = Nullable.GetUnderlyingType(type);
         if (underlyingType != null)
            type = underlyingType;

         if (TypeToStringConverters.TryGetValue(type, out var converter))
            return name + KeyValueSeparator + converter(value);

         return name + KeyValueSeparator + string.Format(CultureInfo.InvariantCulture, "{0}", value);
      }

      private static string StringifyBoolean(bool t)
      {
         return t ? "yes" : "no";
      }

      /// <summary>
      /// Always writes the clock form, so a range parsed from npt text is sent back as "clock=...".
      /// An open end gives a trailing "-".
      /// </summary>
      private static string StringifyRange(TimeRange range)
      {
         var start = range.StartUtc.ToClockString();

         var end = range.EndUtc.HasValue
            ? range.EndUtc.Value.ToClockString()
            : "";

         return "clock=" + start + "-" + end;
      }

      /// <summary>
      /// TotalSeconds is formatted invariantly: 60 seconds gives "abc;timeout=60" and 1.5 seconds
      /// gives "abc;timeout=1.5", which ParseSession reads back.
      /// </summary>
      private static string StringifySession(Session session)
      {
         return session.Timeout.HasValue
            ? string.Format(CultureInfo.InvariantCulture, "{0};timeout={1}", session.Id, session.Timeout.Value.TotalSeconds)
            : session.Id;
      }

      /// <summary>
      /// Always writes the interleaved parameter, which ParseTransport requires.
      /// </summary>
      private static string StringifyTransport(Transport transport)
      {
         return string.Format(CultureInfo.InvariantCulture, "{0};{1};interleaved={2}-{3}",
            transport.Specifier,
            transport.Delivery,
            transport.InterleavedStart,
            transport.InterleavedEnd);
      }

      /// <summary>
      /// nc is written as eight lowercase hex digits, so 1 becomes "00000001", matching the
      /// hexadecimal parse in ParseDigestAuthorizationRequest.
      /// </summary>
      private static string StringifyDigestAuthorizationRequest(DigestAuthorizationRequest digestAuthorizationRequest)
      {
         return "Digest " +
                "username=\"" + digestAuthorizationRequest.Username + "\", " +
                "realm=\"" + digestAuthorizationRequest.Realm + "\", " +
                "nonce=\"" + digestAuthorizationRequest.Nonce + "\", " +
                "uri=\"" + digestAuthorizationRequest.Uri + "\", " +
                "qop=\"" + digestAuthorizationRequest.QualityOfProtection + "\", " +
                string.Format(CultureInfo.InvariantCulture, "nc=\"{0:x8}\", ", digestAuthorizationRequest.NonceCount) +
                "cnonce=\"" + digestAuthorizationRequest.ClientNonce + "\", " +
                "response=\"" + digestAuthorizationRequest.Response + "\", " +
                "opaque=\"" + digestAuthorizationRequest.Opaque + "\"";
      }

      /// <summary>
      /// Writes the four fields that ParseDigestWwwAuthenticateResponse reads back, every value in
      /// quotes.
      /// </summary>
      private static string StringifyDigestWwwAuthenticateResponse(DigestWwwAuthenticateResponse digestWwwAuthenticateResponse)
      {
         return "Digest " +
                "realm=\"" + digestWwwAuthenticateResponse.Realm + "\", " +
                "qop=\"" + digestWwwAuthenticateResponse.QualityOfProtection + "\", " +
                "nonce=\"" + digestWwwAuthenticateResponse.Nonce + "\", " +
                "opaque=\"" + digestWwwAuthenticateResponse.Opaque + "\"";
      }

      /// <summary>
      /// Looks up the enum member's field by its name and returns its RtspPropertyName, or the
      /// member name itself when there is no attribute.
      /// </summary>
      private static string GetRtspPropertyNameFromEnum(Enum e)
      {
         var att = e.GetType().GetField(e.ToString()).GetCustomAttribute<RtspPropertyNameAttribute>();
         return att != null
            ? att.Name
            : e.ToString();
      }

      private static string GetRtspPropertyNameFromProperty(PropertyInfo property)
      {
         var att = property.GetCustomAttribute<RtspPropertyNameAttribute>();
         return att != null
            ? att.Name
            : property.Name;
      }
   }
}
