/*
 * Exercises the client side of the command/query protocol against a TestSite. The tests cover how
 * commands flatten into named parameters and how Execute turns 200, 400 and 500 answers into Data,
 * validation errors and error callbacks. They also check that offline and unreachable states
 * report a no-connection error, and that cookies are stored per host authority. Each test creates
 * its own TestSite, which repoints SiteUrl, so the tests depend on running one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using quavelix.Data.Base;
using quavelix.Data.Commands;
using quavelix.Data.Extensions;
using quavelix.Data.Queries;
using quavelix.Data.Shared;
using quavelix.Data.SharedModels;
using Xunit;

namespace quavelix.Tests
{
    public class WireProtocolTests
    {
        [Fact]
        public void CommandParametersSkipIgnoredMembersAndSpellNestedAndListPaths()
        {
            // AdPrice is given a value yet must not appear among the parameters, and neither may
            // Result.
            var review = new ReviewAdCommand { Id = 7, Password = "pw", AdPrice = 10m, SafeCardData = new byte[] { 1 } };
            var reviewNames = review.GetParameters().Select(p => p.Key).ToList();
            Assert.Contains("Password", reviewNames);
            Assert.Contains("SafeCardData", reviewNames);
            Assert.DoesNotContain("AdPrice", reviewNames);
            Assert.DoesNotContain("Result", reviewNames);

            var create = new CreateAdCommand();
            create.ChangeAdContactInfoCmd.Name = "Ana";
            // Nested command members are named with dotted paths, and list items with an index, as
            // in "ChangeAdMediaCmd.Images[0].Title".
            create.ChangeAdMediaCmd.Images = new List<MediaInput> { new MediaInput { Title = "a.jpg" } };
            create.ChangeAdPropertiesCmd = new CreateAdCommand.ChangeAdPropertiesCommand
            {
                TypeEnum = quavelix.Data.Enums.AdCategoryType.ForRent,
                AdProperties = new[] { new CreateAdCommand.ChangeAdPropertiesCommand.Ad_PropertyInput { ID_Property = 3, Value = "x" } }
            };
            var values = create.GetParameters().ToDictionary(p => p.Key, p => p.Value);
            Assert.Equal("Ana", values["ChangeAdContactInfoCmd.Name"]);
            Assert.Equal("a.jpg", values["ChangeAdMediaCmd.Images[0].Title"]);
            Assert.Equal("3", values["ChangeAdPropertiesCmd.AdProperties[0].ID_Property"]);
            // The enum goes over the wire as its numeric value, "8", not as its name.
            Assert.Equal("8", values["ChangeAdPropertiesCmd.TypeEnum"]);
            // ChangeAdPriceCmd is never assigned here, and the test expects no
            // "ChangeAdPriceCmd.Value" key.
            Assert.False(values.ContainsKey("ChangeAdPriceCmd.Value"));
        }

        [Fact]
        public async Task ExecuteAnswersDataValidationAndErrorsThroughItsCallbacks()
        {
            // The three answers are dequeued in order, one per request, by the three Execute calls
            // below.
            var answers = new Queue<(int, string, string[])>(new[]
            {
                (200, "12", (string[])null),
                (400, "{\"Message\":\"Invalid\",\"ModelStates\":[{\"Name\":\"ChangeAdContactInfoCmd.Name\",\"IsValid\":false,\"ErrorMessage\":\"Required\"}]}", null),
                (500, "{\"Message\":\"Broken\"}", null)
            });
            using var site = new TestSite((request, body) => answers.Dequeue());
            var errors = new List<HttpMessageBase.ResponseError>();
            var query = new GetAppMinVersionQuery();
            int? seen = null;

            // Execute takes an error callback and an optional success callback. On a 200 answer
            // the parsed value appears in the returned Data, in query.Result and in the callback.
            var ok = await query.Execute(errors.Add, v => seen = v);
            Assert.True(ok.Success);
            Assert.Equal(12, ok.Data);
            Assert.Equal(12, query.Result);
            Assert.Equal(12, seen);
            Assert.Empty(errors);
            Assert.Equal("GET", site.Requests[0].Method);
            Assert.EndsWith("Api/GetAppMinVersionQuery", site.Requests[0].Url);

            var invalid = await new CreateAdCommand().Execute(errors.Add);
            Assert.False(invalid.Success);
            // On failure Data holds the type's default: 0 here, and null for the second failure
            // below.
            Assert.Equal(0, invalid.Data);
            Assert.True(errors[0].IsValidation);
            // A 400 body carrying ModelStates becomes a validation error whose entries can be
            // looked up by parameter path.
            Assert.Equal("Required", errors[0].ModelStates.GetValidations("ChangeAdContactInfoCmd.Name").Single().ErrorMessage);
            Assert.Equal("POST", site.Requests[1].Method);
            // An untouched bool is still posted as "false", so default values are not left out of
            // the body.
            Assert.Contains("ChangeAdContactInfoCmd.IsCompany=false", site.Requests[1].Body);

            var failed = await new GetAppDataVersionQuery().Execute(errors.Add);
            Assert.False(failed.Success);
            Assert.Null(failed.Data);
            Assert.False(errors[1].IsValidation);
            Assert.Equal("Broken", errors[1].Message);
            // Each failed call produced exactly one error.
            Assert.Equal(2, errors.Count);
        }

        [Fact]
        public async Task OfflineAndUnreachableReportNoConnectionOnce()
        {
            using var site = new TestSite((request, body) => (200, "1", null));
            var errors = new List<HttpMessageBase.ResponseError>();
            // IsOnlineCheck is a static hook. The finally block resets it to null so later tests
            // see the normal online state.
            HttpMessageBase.IsOnlineCheck = () => false;
            try
            {
                var offline = await new GetAppMinVersionQuery().Execute(errors.Add);
                Assert.False(offline.Success);
                // When offline, Execute fails without sending any request.
                Assert.Empty(site.Requests);
            }
            finally
            {
                HttpMessageBase.IsOnlineCheck = null;
            }

            // A port that has just been freed has no listener, so this call fails with a
            // connection error.
            PCLAppConfig.ConfigurationManager.AppSettings["SiteUrl"] = "http://127.0.0.1:" + TestSite.FreePort() + "/";
            var unreachable = await new GetAppMinVersionQuery().Execute(errors.Add);
            Assert.False(unreachable.Success);
            Assert.Equal(2, errors.Count);
            // Offline and unreachable both report Error_NoConnection, once per call.
            Assert.All(errors, e => Assert.Equal(quavelix.Data.Res.Strings.Error_NoConnection, e.Message));
        }

        [Fact]
        public async Task CookiesAreKeptPerAuthorityAndDroppedWhenExpired()
        {
            // Sign-out answers with an already expired cookie, and every other request sets "abc".
            using var site = new TestSite((request, body) =>
                request.Url.AbsolutePath.EndsWith("SignOutAccountCommand")
                    ? (200, "\"\"", new[] { "PazarAdvAuth=; expires=Thu, 01 Jan 1970 00:00:00 GMT; path=/" })
                    : (200, "5", new[] { "PazarAdvAuth=abc; path=/; HttpOnly" }));
            var authority = new Uri(site.Url).Authority;

            await new GetCurrentAdvertiserQuery().Execute();
            Assert.Equal("abc", PazarSettings.GetCookiesCollection(authority)["PazarAdvAuth"]?.Value);
            // Cookies are stored per host:port authority, so another port on the same host has
            // none.
            Assert.Empty(PazarSettings.GetCookiesCollection("127.0.0.1:1"));

            await new GetCurrentAdvertiserQuery().Execute();
            // The stored cookie is sent back on the next request to the same authority.
            Assert.Equal("PazarAdvAuth=abc", site.Requests[1].Cookie);

            await new SignOutAccountCommand().Execute();
            // The expired Set-Cookie from sign-out removes the stored cookie.
            Assert.Empty(PazarSettings.GetCookiesCollection(authority));
        }
    }
}
