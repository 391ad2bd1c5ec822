/*
 * Answers server requests inside the process with responses built in code, so no network traffic
 * takes place. EnqueueRequest only writes a debug log entry and drops the request. The three send
 * methods all lead to GetFakeResponse. That method checks the request's runtime type and fills in
 * a status, an HTTP code and, for server and app-create requests, a settings object plus its JSON
 * form. Calls share no state apart from a disposed flag that nothing reads, and each call builds a
 * new TeamServerResponse, so calls need no particular order.
 */
using Telrario.TeamServer.Requests;
using NLog;
using System;
using System.Threading.Tasks;
using Telrario.Common.Logs;
using Telrario.Common.TeamServerMessages;
using Telrario.Common.TeamServerMessages.AppCreate;
using Telrario.Common.TeamServerMessages.ServerStartup;
using System.Net;
using Telrario.Common.Serialization;
using System.Threading;

namespace Telrario.TeamServer
{
    /// <summary>
    /// Offline client for no TS integration tests.
    /// Do not use for runtime.
    /// </summary>
    public class FakeTeamServerClient : ITeamServerCommunication
    {
        /// <summary>
        /// Static and shared by every instance; only EnqueueRequest writes to it. The send path
        /// logs nothing.
        /// </summary>
        private static readonly ILogger Logger = NLogManager.CreateLogger("FakeTeamServerClient");

        /// <summary>
        /// Set only by Dispose(bool), and no member reads it. After disposal, every method still
        /// returns responses as before.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Skips sending the request all together
        /// </summary>
        /// <param name="request">Do not attempt to send this request</param>
        public void EnqueueRequest(TeamServerBaseRequest request)
        {
            // The message is passed as a lambda, so the string, including the request's type and
            // ServicePath, is built only if the logger runs the lambda. The request is not stored,
            // queued or answered, so a caller gets no response for anything sent this way.
            Logger.Debug(() => $"Enqueing request of type {request.GetType()} to:{request.ServicePath}");
            // Nothing to do.
        }

        /// <summary>
        /// Picks a response by testing the request's runtime type in a fixed order, and the first
        /// matching branch wins. A request type that matches no branch keeps the defaults set
        /// below: Success, 200 and an empty body, with TsObject left unset. Example: a
        /// VersionRequest leaves with Success, 304 NotModified and an empty body. This method is
        /// public, so callers can use it without going through the send methods.
        /// </summary>
        public TeamServerResponse GetFakeResponse(TeamServerBaseRequest teamServerRequest)
        {
            // Defaults that every branch starts from. Each branch overwrites only the fields that
            // differ. The archived-app case is the one branch that changes Status as well as
            // ResponseCode.
            var teamServerResponse = new TeamServerResponse
            {
                Status = ResponseStatus.Success, ResponseCode = HttpStatusCode.OK, ResponseBody = string.Empty
            };
            // Server requests get a settings object. It starts from the default feature config,
            // and the Assess sanitizer and validator lists get extra entries before serialization.
            if (teamServerRequest is ServerRequest)
            {
                // The entries added below are appended to whatever Sanitizers and Validators lists
                // the default settings already hold. They do not replace those lists.
                var workingServerObject = ServerFeatureConfig.GetDefaultSettings();
                // Each Api value is written as a return type, then a fully qualified type and
                // method name, then the parameter types in parentheses. This entry and the next
                // four set no Rules.
                workingServerObject.Features.Assess.Sanitizers.Add(new Sanitizer
                {
                    Api = "System.String CorePolicy.controls.FabrikamUtil.SanitizerFromTeamServer(System.String*)"
                });

                // A validator entry with the same signature layout as the sanitizer above, but
                // with a Boolean return type.
                workingServerObject.Features.Assess.Validators.Add(new Validator
                {
                    Api = "System.Boolean CorePolicy.controls.FabrikamUtil.ValidatorFromTeamServer(System.String*)"
                });

                // Unlike the other validators here, this signature returns String and takes three
                // parameters.
                workingServerObject.Features.Assess.Validators.Add(new Validator
                {
                    Api = "System.String Telrario.TestsCommon.BrowserHarness.SafeUriValidator.Validate(System.String*,System.String*,System.String*)"
                });

                // Same method signature layout as the first sanitizer, under a different
                // namespace.
                workingServerObject.Features.Assess.Sanitizers.Add(new Sanitizer
                {
                    Api = "System.String AspNetWebApi.Controllers.Assess.Control.FabrikamUtil.SanitizerFromTeamServer(System.String*)"
                });

                workingServerObject.Features.Assess.Validators.Add(new Validator
                {
                    Api = "System.Boolean AspNetWebApi.Controllers.Assess.Control.FabrikamUtil.ValidatorFromTeamServer(System.String*)"
                });

                // This is the first entry with a Rules list. It holds one rule id, cmd-injection,
                // which is also the Id of a protection rule in the app-create branch.
                workingServerObject.Features.Assess.Sanitizers.Add(new Sanitizer
                {
                    Api = "System.String AspNetWebApi.Controllers.Assess.Control.FabrikamUtil.SpecificSanitizerFromTeamServer(System.String*)",
                    Rules = new System.Collections.Generic.List<string> {"cmd-injection"}
                });

                // The validator counterpart of the sanitizer above, also limited by its Rules list
                // to cmd-injection.
                workingServerObject.Features.Assess.Validators.Add(new Validator
                {
                    Api = "System.Boolean AspNetWebApi.Controllers.Assess.Control.FabrikamUtil.SpecificValidatorFromTeamServer(System.String*)",
                    Rules = new System.Collections.Generic.List<string> {"cmd-injection"}
                });

                // The body is serialized from the finished object after every entry has been
                // added, so the JSON text and TsObject describe the same lists at this point.
                // Later changes to TsObject would not show up in ResponseBody, because that is a
                // separate string.
                teamServerResponse.ResponseBody = JsonUtil.SerializeObject(workingServerObject);
                // Callers can read the typed object directly without parsing ResponseBody.
                teamServerResponse.TsObject = workingServerObject;
            }
            else if (teamServerRequest is ServerActivityRequest)
            {
                // Server activity requests get 304 NotModified with the default Success status and
                // an empty body. No TsObject is set.
                teamServerResponse.ResponseCode = HttpStatusCode.NotModified;
            }
            else if (teamServerRequest is AppCreateRequest appCreate)
            {
                // The check is case-sensitive, so "ShopArchived" takes this branch and
                // "Shop-archived" does not. A null AppName would throw here. An archived name
                // never reaches the AuthzTest or ScreenerWeb checks further down.
                if (appCreate.Application.AppName.EndsWith("Archived"))
                {
                    // 409 Conflict together with the AppArchived status. The body stays empty and
                    // no settings object is built.
                    teamServerResponse.ResponseCode = HttpStatusCode.Conflict;
                    teamServerResponse.Status = ResponseStatus.AppArchived;
                }
                else
                {
                    // Each array is created once and the same reference is assigned to several
                    // exclusions below. Changing an element through one exclusion's Modes would
                    // change it for every exclusion that shares the array.
                    string[] modesDefend = new string[] { "defend" };
                    string[] modesAssess = new string[] { "assess" };

                    // This one list instance is shared by all five defend-mode input exclusions. A
                    // change through any of them affects all five.
                    var protectUrls = new System.Collections.Generic.List<string>() { ".*protect/exclusions/.*" };

                    // A new settings tree is built on every call. Assess starts with an empty
                    // DisabledRules list that the name checks further down may fill. Protect
                    // carries protection rules and virtual patches, followed by the exclusion and
                    // data-masking settings.
                    var appCreateResponse = new AppCreateResponse()
                    {
                        Success = true,
                        Settings = new AppCreationSettings()
                        {
                            Assess = new AppAssessSettings() { DisabledRules = new System.Collections.Generic.List<string>() },
                            Protect = new AppProtectSettings()
                            {
                                ProtectionRules = new System.Collections.Generic.List<ProtectionRule>()
                                {
                                    new ProtectionRule()
                                    {
                                        // Sixteen protection rules, all in BLOCKING mode.
                                        // BlockAtEntry is true only for sql-injection and
                                        // unsafe-file-upload. The last four entries have empty
                                        // names, and two path-traversal entries share one Name, so
                                        // Id is the only field that tells every entry apart.
                                        Id = "sql-injection",
                                        Name = "Sql Injection",
                                        Mode = ProtectionMode.BLOCKING,
                                        BlockAtEntry = true
                                    },
                                    new ProtectionRule()
                                    {
                                        Id = "reflected-xss",
                                        Name = "XSS",
                                        Mode = ProtectionMode.BLOCKING,
                                        BlockAtEntry = false
                                    },
                                    new ProtectionRule()
                                    {
                                        Id = "cmd-injection",
                                        Name = "Command Injection",
                                        Mode = ProtectionMode.BLOCKING,
                                        BlockAtEntry = false
                                    },
                                    new ProtectionRule()
                                    {
                                        Id = "cmd-injection-semantic-chained-commands",
                                        Name = "Command Injection Chained Commands",
                                        Mode = ProtectionMode.BLOCKING,
                                        BlockAtEntry = false
                                    },
                                    new ProtectionRule()
                                    {
                                        Id = "cmd-injection-semantic-dangerous-paths",
                                        Name = "Command Injection Dangerous Paths",
                                        Mode = ProtectionMode.BLOCKING,
                                        BlockAtEntry = false
                                    },
                                    new ProtectionRule()
                                    {
                                        Id = "cmd-injection-command-backdoors",
                                        Name = "Command Injection Command Backdoors",
                                        Mode = ProtectionMode.BLOCKING,
                                        BlockAtEntry = false
                                    },
                                    new ProtectionRule()
                                    {
                                        Id = "path-traversal",
                                        Name = "Path Traversal",
                                        Mode =   ProtectionMode.BLOCKING,
                                        BlockAtEntry = false
                                    },
                                    new ProtectionRule()
                                    {
                                        Id = "path-traversal-semantic-file-security-bypass",
                                        Name = "Path Traversal",
                                        Mode = ProtectionMode.BLOCKING,
                                        BlockAtEntry = false
                                    },
                                    new ProtectionRule()
                                    {
                                        Id ="xxe",
                                        Name = "XML External Entity",
                                        Mode = ProtectionMode.BLOCKING,
                                        BlockAtEntry = false
                                    },
                                    new ProtectionRule()
                                    {
                                        Id = "method-tampering",
                                        Name = "Method Tampering",
                                        Mode = ProtectionMode.BLOCKING,
                                        BlockAtEntry = false
                                    },
                                    new ProtectionRule()
                                    {
                                        Id = "untrusted-deserialization",
                                        Name = "Untrusted Deserialization",
                                        Mode = ProtectionMode.BLOCKING,
                                        BlockAtEntry = false
                                    },
                                    new ProtectionRule()
                                    {
                                        Id = "unsafe-file-upload",
                                        Name = "Unsafe File Upload",
                                        Mode = ProtectionMode.BLOCKING,
                                        BlockAtEntry = true
                                    },
                                    new ProtectionRule()
                                    {
                                        Id = "sql-injection-semantic-chaining",
                                        Name = "",
                                        Mode = ProtectionMode.BLOCKING,
                                        BlockAtEntry = false
                                    },
                                    new ProtectionRule()
                                    {
                                        Id = "sql-injection-semantic-dangerous-functions",
                                        Name = "",
                                        Mode = ProtectionMode.BLOCKING,
                                        BlockAtEntry = false
                                    },
                                    new ProtectionRule()
                                    {
                                        Id = "sql-injection-semantic-suspicious-unions",
                                        Name = "",
                                        Mode = ProtectionMode.BLOCKING,
                                        BlockAtEntry = false
                                    },
                                    new ProtectionRule()
                                    {
                                        Id = "sql-injection-semantic-tautologies",
                                        Name = "",
                                        Mode = ProtectionMode.BLOCKING,
                                        BlockAtEntry = false
                                    }
                                },
                                VirtualPatches = new System.Collections.Generic.List<VirtualPatch>()
                                {
                                    new VirtualPatch()
                                    {
                                        // Three virtual patches, each identified by its Uuid. Each
                                        // patch fills exactly one condition list, Urls, Headers or
                                        // Parameters in turn, and leaves the other two unset.
                                        Name = "Blocked Url for integration test",
                                        Uuid = "blockedUrl",
                                        Urls = new System.Collections.Generic.List<VirtualPatchCondition>()
                                        {
                                            new VirtualPatchCondition()
                                            {
                                                // The URL condition pairs the URL input with the
                                                // CONTAINS evaluation and a path fragment. It sets
                                                // no Name, because a URL has none, whereas the
                                                // header and parameter conditions name their input.
                                                Input = ConditionInputType.URL,
                                                Evaluation = EvaluationType.CONTAINS,
                                                Value = "/Protect/VirtualPatch/ByUrl.aspx",
                                            }
                                        },
                                    },
                                    new VirtualPatch()
                                    {
                                        Name = "Blocked Header for integration test",
                                        Uuid = "blockedHeader",
                                        Headers = new System.Collections.Generic.List<VirtualPatchCondition>()
                                        {
                                            new VirtualPatchCondition()
                                            {
                                                // The header condition targets a header named
                                                // BlockedHeader. Read as a regular expression, the
                                                // value .* matches any header value, including an
                                                // empty one.
                                                Input = ConditionInputType.HEADER,
                                                Evaluation = EvaluationType.MATCHES,
                                                Name = "BlockedHeader",
                                                Value = ".*",
                                            }
                                        },
                                    },
                                    new VirtualPatch()
                                    {
                                        Name = "Blocked parameter for integration test",
                                        Uuid = "blockedParameter",
                                        Parameters = new System.Collections.Generic.List<VirtualPatchCondition>()
                                        {
                                            new VirtualPatchCondition()
                                            {
                                                // Unlike the header patch, this condition uses
                                                // EQUALS with the literal text "true" for the
                                                // parameter named blocked.
                                                Input = ConditionInputType.PARAMETER,
                                                Evaluation = EvaluationType.EQUALS,
                                                Name = "blocked",
                                                Value = "true"
                                            }
                                        },
                                    },
                                }
                            },
                            Exclusions = new AppExclusionSettings
                            {
                                CodeExclusions = new System.Collections.Generic.List<CodeExclusion>
                                {
                                    new CodeExclusion
                                    {
                                        // The defend-mode code exclusion lists one denylisted
                                        // frame. The assess-mode exclusion lists the same
                                        // InputExclusionsController.CodeExcluded member under
                                        // three different root namespaces.
                                        Name = "Protect Code Exclusion",
                                        Modes = modesDefend,
                                        Denylist = new string[] { "QsUpdateCodeExclusion.SafeStackFrame" },
                                    },
                                    new CodeExclusion
                                    {
                                        Name = "Assess Code Exclusion",
                                        Modes = modesAssess,
                                        Denylist = new string[]
                                        {
                                            "AspNetWebApi.Controllers.Assess.Exclusions.InputExclusionsController.CodeExcluded",
                                            "DotnetCoreShared.Controllers.Assess.Exclusions.InputExclusionsController.CodeExcluded",
                                            "AspNetMvc.Controllers.Assess.Exclusions.InputExclusionsController.CodeExcluded",
                                        },
                                    },
                                },
                                InputExclusions = new System.Collections.Generic.List<InputExclusion>
                                {
                                    new InputExclusion
                                    {
                                        // Ten input exclusions: five in defend mode that share
                                        // protectUrls, and five in assess mode that each have
                                        // their own single URL pattern. Among the defend ones,
                                        // Rules is left unset for parameter and body, holds one id
                                        // for header, three ids for cookie, and is an empty array
                                        // for query string. Query string and body exclusions set
                                        // no InputName in either mode.
                                        Name = "Protect Input Parameter",
                                        Modes = modesDefend,
                                        InputType = ExclusionInputType.PARAMETER,
                                        InputName = "input",
                                        MatchStrategy = UrlMatchingStrategy.ONLY,
                                        Urls = protectUrls
                                    },
                                    new InputExclusion
                                    {
                                        Name = "Protect Header Parameter",
                                        Modes = modesDefend,
                                        Rules = new string[]{"reflected-xss"},
                                        InputType = ExclusionInputType.HEADER,
                                        InputName = "input",
                                        MatchStrategy = UrlMatchingStrategy.ONLY,
                                        Urls = protectUrls
                                    },
                                    new InputExclusion
                                    {
                                        Name = "Protect Cookie Parameter",
                                         Modes = modesDefend,
                                        Rules = new string[]{"reflected-xss", "sql-injection", "path-traversal"},
                                        InputType = ExclusionInputType.COOKIE,
                                        InputName = "input",
                                        MatchStrategy = UrlMatchingStrategy.ONLY,
                                        Urls = protectUrls
                                    },
                                    new InputExclusion
                                    {
                                        Name = "Protect Querystring Parameter",
                                        Modes = modesDefend,
                                        Rules = new string[]{},
                                        InputType = ExclusionInputType.QUERYSTRING,
                                        MatchStrategy = UrlMatchingStrategy.ONLY,
                                        Urls = protectUrls
                                    },
                                    new InputExclusion
                                    {
                                        Name = "Protect Body Parameter",
                                        Modes = modesDefend,
                                        InputType = ExclusionInputType.BODY,
                                        MatchStrategy = UrlMatchingStrategy.ONLY,
                                        Urls = protectUrls
                                    },
                                    new InputExclusion
                                    {
                                        Name = "Assess Input Parameter",
                                        Modes = modesAssess,
                                        InputType = ExclusionInputType.PARAMETER,
                                        InputName = "input",
                                        MatchStrategy = UrlMatchingStrategy.ONLY,
                                        Urls = new System.Collections.Generic.List<string>()
                                        {
                                            ".*/exclusions/input/param"
                                        }
                                    },
                                    new InputExclusion
                                    {
                                        Name = "Assess Header Parameter",
                                        Modes = modesAssess,
                                        InputType = ExclusionInputType.HEADER,
                                        InputName = "ExcludeHeader",
                                        MatchStrategy = UrlMatchingStrategy.ONLY,
                                        Urls = new System.Collections.Generic.List<string>()
                                        {
                                            ".*/exclusions/input/header"
                                        }
                                    },
                                    new InputExclusion
                                    {
                                        Name = "Assess Cookie Parameter",
                                        Modes = modesAssess,
                                        InputType = ExclusionInputType.COOKIE,
                                        InputName = "ExcludeCookie",
                                        MatchStrategy = UrlMatchingStrategy.ONLY,
                                        Urls = new System.Collections.Generic.List<string>()
                                        {
                                            ".*/exclusions/input/cookie"
                                        }
                                    },
                                    new InputExclusion
                                    {
                                        Name = "Assess Querystring Parameter",
                                        Modes = modesAssess,
                                        InputType = ExclusionInputType.QUERYSTRING,
                                        MatchStrategy = UrlMatchingStrategy.ONLY,
                                        Urls = new System.Collections.Generic.List<string>()
                                        {
                                            ".*/exclusions/input/query-string"
                                        }
                                    },
                                    new InputExclusion
                                    {
                                        Name = "Assess Body Parameter",
                                        Modes = modesAssess,
                                        InputType = ExclusionInputType.BODY,
                                        MatchStrategy = UrlMatchingStrategy.ONLY,
                                        Urls = new System.Collections.Generic.List<string>()
                                        {
                                            ".*/exclusions/input/body"
                                        }
                                    }
                                },
                                UrlExclusions = new System.Collections.Generic.List<UrlExclusion>
                                {
                                    new UrlExclusion
                                    {
                                        Name = "Safe Rasp Folder",
                                        Modes = modesDefend,
                                        MatchStrategy = UrlMatchingStrategy.ONLY,
                                        Urls = new System.Collections.Generic.List<string>()
                                        {
                                            "/CorePolicy_v4_x64_IPM/rasp/excludedUrl/.*"
                                        }
                                    },
                                    new UrlExclusion
                                    {
                                        Name = "Safe Protect Folder",
                                        Modes = modesDefend,
                                        MatchStrategy = UrlMatchingStrategy.ONLY,
                                        Urls = new System.Collections.Generic.List<string>()
                                        {
                                            ".*/exclusions/input/url"
                                        }
                                    },
                                    new UrlExclusion
                                    {
                                        Name = "Safe Assess Folder",
                                        Modes = modesAssess,
                                        MatchStrategy = UrlMatchingStrategy.ONLY,
                                        Urls = new System.Collections.Generic.List<string>
                                        {
                                            ".*/exclusions/input/url",
                                            ".*/exclusions/trigger/response/body",
                                            ".*/exclusions/trigger/response/header",
                                            ".*/exclusions/trigger/response/cookie",
                                        }
                                    },
                                }
                            },
                            DataMaskingSettings = new DataMaskingSettings
                            {
                                ShouldMaskHttpBody = true,
                                Rules = new System.Collections.Generic.List<DataMaskingRule>
                                    {
                                        new DataMaskingRule
                                        {
                                            // Masking of HTTP bodies is switched on, with four
                                            // keyword groups. The "testing" rule's keyword "input"
                                            // is the same text used as InputName by several input
                                            // exclusions above.
                                            Name = "address",
                                            Keywords = new System.Collections.Generic.List<string>
                                            {
                                                "addr",
                                                "address",
                                                "city",
                                                "cityname",
                                                "country"
                                            },
                                        },
                                        new DataMaskingRule
                                        {
                                            Name = "authentication",
                                            Keywords = new System.Collections.Generic.List<string>
                                            {
                                                "apitoken",
                                                "token",
                                                "apikey"
                                            }
                                        },
                                        new DataMaskingRule
                                        {
                                            Name = "credentials",
                                            Keywords = new System.Collections.Generic.List<string>
                                            {
                                                "password",
                                                "passwd",
                                                "username",
                                                "secret"
                                            },
                                        },
                                        new DataMaskingRule
                                        {
                                            Name = "testing",
                                            Keywords = new System.Collections.Generic.List<string>
                                            {
                                                "input"
                                            }
                                        },
                                    }
                            }
                        }
                    };

                    // Contains is case-sensitive, and AuthzTest is checked first. A name holding
                    // both markers, such as "AuthzTestScreenerWeb", gets only the disabled rules
                    // and no reactions. A name with neither marker keeps an empty DisabledRules
                    // and an untouched Reactions.
                    if (appCreate.Application.AppName.Contains("AuthzTest"))
                    {
                        // These three ids go into the DisabledRules list that was created earlier
                        // in this same call, so nothing carries over to later calls.
                        appCreateResponse.Settings.Assess.DisabledRules.Add("reflected-xss");
                        appCreateResponse.Settings.Assess.DisabledRules.Add("trace-enabled");
                        appCreateResponse.Settings.Assess.DisabledRules.Add("clickjacking-control-missing");
                    }
                    else if (appCreate.Application.AppName.Contains("ScreenerWeb"))
                    {
                        // Reactions is assigned only in this branch. Every other app name leaves
                        // it as AppCreateResponse initializes it.
                        appCreateResponse.Reactions = new System.Collections.Generic.List<Telrario.Common.TeamServerMessages.AppCreate.Reaction>
                        {
                            // for AgentServiceIntegrationTests to ensure errors on the agent disable the agent.
                            new Telrario.Common.TeamServerMessages.AppCreate.Reaction
                            {
                                // The reaction pairs the ERROR level with the DISABLE operation.
                                Level = TeamServerLogLevel.ERROR,
                                Message = "FAKE ERROR!",
                                Operation = Operation.DISABLE,
                            }
                        };
                    }

                    // Serialization has to come after the name checks above. If it ran earlier,
                    // the JSON would lack the disabled rules or reactions while TsObject, being
                    // the same reference, would still contain them.
                    teamServerResponse.ResponseBody = JsonUtil.SerializeObject(appCreateResponse);
                    teamServerResponse.TsObject = appCreateResponse;
                }
            }
            else if (teamServerRequest is AppActivityRequest)
            {
                // App activity requests get 204 NoContent with Success and an empty body.
                teamServerResponse.ResponseCode = HttpStatusCode.NoContent;
            }
            else if (teamServerRequest is VersionRequest)
            {
                // Version requests are answered like server activity: 304 NotModified and no
                // object.
                teamServerResponse.ResponseCode = HttpStatusCode.NotModified;
            }

            // Every branch, and the fall-through case, returns the one object created at the start
            // of the method.
            return teamServerResponse;
        }

        /// <summary>
        /// No I/O and no waiting. The response is computed on the caller's thread.
        /// </summary>
        public TeamServerResponse SendRequestAndWaitForResponse(TeamServerBaseRequest teamServerRequest)
        {
            return GetFakeResponse(teamServerRequest);
        }

        public async Task<TeamServerResponse> SendRequest(TeamServerBaseRequest teamServerRequest)
        {
            // The response is fully built before Task.FromResult wraps it, so the returned task is
            // already complete. Because the method is async, an exception thrown while building,
            // such as from a null AppName, ends up in the returned task rather than being thrown
            // at the call.
            return await Task.FromResult(SendRequestAndWaitForResponse(teamServerRequest));
        }

        public Task<TeamServerResponse> SendRequest(TeamServerBaseRequest teamServerRequest, CancellationToken connectionCancellationToken)
        {
            // The token is never read. Cancelling it has no effect, because the work has already
            // finished before the task is returned. Exceptions still come back through the task,
            // since this overload returns the async overload's task.
            return SendRequest(teamServerRequest);
        }

        /// <summary>
        /// Holds no resources. It only sets the flag, and the disposing argument is not used. Calls
        /// after the first do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        public void Dispose()
        {
            // This is the only call that passes true, and repeated Dispose calls are harmless.
            Dispose(true);
            // Takes the object out of finalization. This only matters if a derived type adds a
            // finalizer, because this class declares none.
            GC.SuppressFinalize(this);
        }
    }
}
