/*
 * Holds Windows Portable Devices content type identifiers as Guid fields, each named after its
 * constant and built from its hyphenated text when the class is first used.
 */
using System;
namespace brirolio.lib.wpd
{
    /// <summary>
    /// Guid(string) throws FormatException on malformed text. Because these are static field
    /// initializers, such a failure would surface as a TypeInitializationException on first access
    /// to any field.
    /// </summary>
    public static class ContentType
    {
        /// <summary>
        /// The fields are public static but not readonly, so any code can reassign one, and the new
        /// value is seen by every user of the class. Guid equality compares the 128-bit value, so a
        /// Guid obtained elsewhere matches one of these fields by value and not by object identity.
        /// </summary>
        public static Guid WPD_CONTENT_TYPE_ALL = new Guid("80E170D2-1055-4A3E-B952-82CC4F8A8689");
        public static Guid WPD_CONTENT_TYPE_APPOINTMENT = new Guid("0FED060E-8793-4B1E-90C9-48AC389AC631");
        public static Guid WPD_CONTENT_TYPE_AUDIO = new Guid("4AD2C85E-5E2D-45E5-8864-4F229E3C6CF0");
        public static Guid WPD_CONTENT_TYPE_AUDIO_ALBUM = new Guid("AA18737E-5009-48FA-AE21-85F24383B4E6");
        public static Guid WPD_CONTENT_TYPE_CALENDAR = new Guid("A1FD5967-6023-49A0-9DF1-F8060BE751B0");
        public static Guid WPD_CONTENT_TYPE_CERTIFICATE = new Guid("DC3876E8-A948-4060-9050-CBD77E8A3D87");
        public static Guid WPD_CONTENT_TYPE_CONTACT = new Guid("EABA8313-4525-4707-9F0E-87C6808E9435");
        public static Guid WPD_CONTENT_TYPE_CONTACT_GROUP = new Guid("346B8932-4C36-40D8-9415-1828291F9DE9");
        public static Guid WPD_CONTENT_TYPE_DOCUMENT = new Guid("680ADF52-950A-4041-9B41-65E393648155");
        public static Guid WPD_CONTENT_TYPE_EMAIL = new Guid("8038044A-7E51-4F8F-883D-1D0623D14533");
        public static Guid WPD_CONTENT_TYPE_FOLDER = new Guid("27E2E392-A111-48E0-AB0C-E17705A05F85");
        public static Guid WPD_CONTENT_TYPE_FUNCTIONAL_OBJECT = new Guid("99ED0160-17FF-4C44-9D98-1D7A6F941921");
        public static Guid WPD_CONTENT_TYPE_GENERIC_FILE = new Guid("0085E0A6-8D34-45D7-BC5C-447E59C73D48");
        public static Guid WPD_CONTENT_TYPE_GENERIC_MESSAGE = new Guid("E80EAAF8-B2DB-4133-B67E-1BEF4B4A6E5F");
        public static Guid WPD_CONTENT_TYPE_IMAGE = new Guid("EF2107D5-A52A-4243-A26B-62D4176D7603");
        public static Guid WPD_CONTENT_TYPE_IMAGE_ALBUM = new Guid("75793148-15F5-4A30-A813-54ED8A37E226");
        public static Guid WPD_CONTENT_TYPE_MEDIA_CAST = new Guid("5E88B3CC-3E65-4E62-BFFF-229495253AB0");
        public static Guid WPD_CONTENT_TYPE_MEMO = new Guid("9CD20ECF-3B50-414F-A641-E473FFE45751");
        public static Guid WPD_CONTENT_TYPE_MIXED_CONTENT_ALBUM = new Guid("00F0C3AC-A593-49AC-9219-24ABCA5A2563");
        public static Guid WPD_CONTENT_TYPE_NETWORK_ASSOCIATION = new Guid("031DA7EE-18C8-4205-847E-89A11261D0F3");
        public static Guid WPD_CONTENT_TYPE_PLAYLIST = new Guid("1A33F7E4-AF13-48F5-994E-77369DFE04A3");
        public static Guid WPD_CONTENT_TYPE_PROGRAM = new Guid("D269F96A-247C-4BFF-98FB-97F3C49220E6");
        public static Guid WPD_CONTENT_TYPE_SECTION = new Guid("821089F5-1D91-4DC9-BE3C-BBB1B35B18CE");
        public static Guid WPD_CONTENT_TYPE_TASK = new Guid("63252F2C-887F-4CB6-B1AC-D29855DCEF6C");
        public static Guid WPD_CONTENT_TYPE_TELEVISION = new Guid("60A169CF-F2AE-4E21-9375-9677F11C1C6E");
        public static Guid WPD_CONTENT_TYPE_UNSPECIFIED = new Guid("28D8D31E-249C-454E-AABC-34883168E634");
        public static Guid WPD_CONTENT_TYPE_VIDEO = new Guid("9261B03C-3D78-4519-85E3-02C5E1F50BB9");
        public static Guid WPD_CONTENT_TYPE_VIDEO_ALBUM = new Guid("012B0DB7-D4C1-45D6-B081-94B87779614F");
        public static Guid WPD_CONTENT_TYPE_WIRELESS_PROFILE = new Guid("0BAC070A-9F5F-4DA4-A8F6-3DE44D68FD6C");
    }
}
