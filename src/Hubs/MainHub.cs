/*
 * Routes a client's SignalR call to a method on one of the injected modules. CallModuleFunction
 * picks the module by name and finds the method by reflection on first use, caching it as a
 * delegate. It converts the request content to the method's second parameter type, invokes the
 * method with the caller's context, and unwraps any Task result. Lookup and conversion failures
 * come back as message strings, not exceptions.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace TalvoDor.SmartGlyc.Hubs
{
    public class MainHub : Hub
    {
        /// <summary>
        /// Keyed by each module's ModuleName; ToDictionary throws at construction if two modules
        /// share a name.
        /// </summary>
        private readonly Dictionary<string, IModule> _modules;
        private readonly ConcurrentDictionary<string, Delegate> _delegateCache = new ConcurrentDictionary<string, Delegate>();
        public MainHub(IEnumerable<IModule> modules)
        {
            _modules = modules.ToDictionary(m => m.ModuleName, m => m);
        }

        public async Task<object> CallModuleFunction(string moduleName, string functionName, object requestContent)
        {
            if (_modules.TryGetValue(moduleName, out var module))
            {
                // 使用委派快取獲取方法
                string cacheKey = $"{moduleName}.{functionName}";
                // On a cache miss the method is resolved by reflection. A found method with a
                // valid signature is cached, while an unknown name leaves methodDelegate null and
                // ends at the not-found message below.
                if (!_delegateCache.TryGetValue(cacheKey, out var methodDelegate))
                {
                    // GetMethod matches by name only, so an overloaded name throws
                    // AmbiguousMatchException, which nothing here catches.
                    var method = module.GetType().GetMethod(functionName);
                    if (method != null)
                    {
                        // 檢查參數簽名
                        var parameters = method.GetParameters().Select(p => p.ParameterType).ToArray();
                        if (parameters.Length > 0 && parameters[0] == typeof(HubCallerContext)) // 第一個參數必須是 HubCallerContext
                        {
                            // GetDelegateType turns the parameter types plus the return type into
                            // a matching Func, or an Action when the return is void, and the
                            // delegate is bound to this module instance.
                            methodDelegate = method.CreateDelegate(System.Linq.Expressions.Expression.GetDelegateType(parameters.Concat(new[] { method.ReturnType }).ToArray()), module);
                            _delegateCache.TryAdd(cacheKey, methodDelegate);
                        }
                        else
                        {
                            return $"Function '{functionName}' in module '{moduleName}' does not accept a HubCallerContext.";
                        }
                    }
                }

                if (methodDelegate != null)
                {
                    object convertedContent = null;
                    var parameterInfos = methodDelegate.Method.GetParameters();
                    // Only the first two parameters are filled: index 0 gets the context and index
                    // 1, if present, the converted content.
                    bool hasContentParam = parameterInfos.Length > 1;
                    Type contentParamType = hasContentParam ? parameterInfos[1].ParameterType : null;

                    // 解析並轉換 requestContent
                    if (hasContentParam)
                    {
                        try
                        {
                            if (requestContent == null)
                            {
                                // Null content becomes an empty string or a
                                // parameterless-constructor instance; a type without such a
                                // constructor throws and reaches the catch below.
                                convertedContent = contentParamType == typeof(string) ? "" : Activator.CreateInstance(contentParamType);
                            }
                            else if (contentParamType == typeof(string))
                            {
                                convertedContent = requestContent.ToString(); // 直接傳遞字串
                            }
                            else if (IsJson(requestContent.ToString())) // 嘗試解析為 JSON 格式
                            {
                                convertedContent = JsonConvert.DeserializeObject(requestContent.ToString(), contentParamType);
                            }
                            else // 若無法解析為 JSON，嘗試轉換為參數類型
                            {
                                // Looks for a constructor of the parameter type that accepts the
                                // raw object; if none fits, the exception goes to the catch.
                                convertedContent = Activator.CreateInstance(contentParamType, requestContent);
                            }
                        }
                        catch
                        {
                            // This catch covers conversion only; exceptions from the invoked
                            // method itself are not turned into a message.
                            return $"Invalid request content format for function '{functionName}' in module '{moduleName}'. Expected type: {contentParamType?.Name ?? "Unknown"}.";
                        }
                    }

                    // 調用方法
                    object[] parameters = hasContentParam ? new object[] { Context, convertedContent } : new object[] { Context };
                    var result = methodDelegate.DynamicInvoke(parameters);

                    // 檢查返回值是否為 Task
                    if (result is Task taskResult)
                    {
                        await taskResult.ConfigureAwait(false);

                        // 提取 Result
                        var taskType = taskResult.GetType();
                        // The declared return type is checked because the runtime object behind a
                        // plain Task can itself be a generic task. For Task<AuthResponse> the
                        // Result is read by reflection; for Task the caller gets null.
                        if (methodDelegate.Method.ReturnType.IsGenericType) // 只有宣告為泛型 Task<T> 才有 Result
                        {
                            return taskType.GetProperty(nameof(Task<object>.Result))?.GetValue(taskResult);
                        }
                        return null;
                    }

                    // 如果是同步方法，直接返回 result
                    return result;
                }
                else
                {
                    return $"Function '{functionName}' not found in {moduleName}.";
                }
            }
            return $"Module '{moduleName}' not found.";
        }


        // 處理心跳
        public async Task Heartbeat()
        {
            // Replies only to the calling connection, with no payload.
            await Clients.Caller.SendAsync("HeartbeatResponse");
        }


        // 覆寫 OnDisconnectedAsync 方法
        public override async Task OnDisconnectedAsync(Exception? exception)
        {
            Console.WriteLine($"使用者 {Context.User?.Identity?.Name} 已斷線");

            await base.OnDisconnectedAsync(exception);
        }

        // Helper to check if content is JSON
        private bool IsJson(string input)
        {
            input = input.Trim();
            // Only the first and last characters are checked, so "{not json}" passes and then
            // fails in DeserializeObject, producing the format error message.
            return (input.StartsWith("{") && input.EndsWith("}")) ||
                   (input.StartsWith("[") && input.EndsWith("]"));
        }
    }
}
