/*
 * Checks that PluginRequest.Parse splits a page message into header, metadata and data, for both
 * the JSON envelope form and the slash-separated bridge form. Each test parses one literal string
 * and inspects the public fields of the result. No state is shared between tests.
 */
using lordaLix.RT.Library;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lordaLix.Tests.RT
{
    public class PluginRequestTests
    {
        [Fact]
        public void Parse_reads_header_meta_and_data_of_a_page_message()
        {
            // The outer keys are HDR and meta, and the header keys are in lower case, yet the
            // fields are read as CallbackId and Action. The assertions below therefore only hold
            // if Parse matches these names without regard to letter case.
            var request = PluginRequest.Parse("{\"HDR\":{\"callbackid\":\"cb-7\",\"Plugin\":\"FilePlugin\",\"Action\":\"DownloadFile\"}," +
                "\"meta\":{\"component\":\"CMP1\",\"Task\":\"SYS_SYNC_UPLOAD\",\"Task_Type\":\"STANDARD\"}," +
                "\"data\":{\"fileId\":\"f1\",\"relPath\":\"docs\"}}");

            Assert.Equal("cb-7", request.hdr.CallbackId);
            Assert.Equal("DownloadFile", request.hdr.Action);
            Assert.Equal("CMP1", request.meta.Component);
            Assert.Equal("SYS_SYNC_UPLOAD", request.meta.Task);
            // data comes back as JSON text rather than an object, so it is parsed again to read
            // one field.
            Assert.Equal("f1", (string)JObject.Parse(request.data)["fileId"]);
        }

        /// <summary>
        /// Each row pairs an input with the expected data text: an object, a plain string (returned
        /// without its quotes), an array, and a message with no data key (null). hdr and meta must
        /// be non-null even when the message lacks them.
        /// </summary>
        [Theory]
        [InlineData("{\"data\":{}}", "{}")]
        [InlineData("{\"data\":\"docs/reports\"}", "docs/reports")]
        [InlineData("{\"data\":[1,2]}", "[1,2]")]
        [InlineData("{\"hdr\":{\"CallbackId\":\"x\"}}", null)]
        public void Parse_keeps_data_as_json_text_and_always_gives_meta(string json, string expectedData)
        {
            var request = PluginRequest.Parse(json);

            Assert.Equal(expectedData, request.data);
            Assert.NotNull(request.meta);
            Assert.NotNull(request.hdr);
        }

        [Fact]
        public void Parse_reads_the_exec_bridge_form_keeping_slashes_in_the_arguments()
        {
            // In this form the first three slash-separated parts are plugin, action and callback
            // id. Everything after the third slash becomes data, including the slashes inside the
            // URL.
            PluginRequest request = PluginRequest.Parse("File/DownloadFile/c9/{\"url\":\"http://127.0.0.1/a/b.pdf\"}");

            Assert.Equal("File", request.hdr.Plugin);
            Assert.Equal("DownloadFile", request.hdr.Action);
            Assert.Equal("c9", request.hdr.CallbackId);
            Assert.Equal("{\"url\":\"http://127.0.0.1/a/b.pdf\"}", request.data);
        }
    }
}
