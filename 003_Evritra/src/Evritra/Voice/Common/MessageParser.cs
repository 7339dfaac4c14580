/*
 * Turns JSON text into message objects with Newtonsoft.Json in two passes. The first pass builds
 * the outer object, and any Content declared as object comes back as an untyped JSON token.
 * DeserializeIMessage then reads ContentType, turns that token back into text and deserializes it
 * into the named type, descending into nested IContentData. Each public parser returns false with
 * a default out value on empty input or on any exception, and logs only exceptions.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;

namespace Evritra.Voice.Common
{
    public class MessageParser
    {
        #region Client端和Service端解析传来的消息
        /// <summary>
        /// 解析C端传过来的消息
        /// </summary>
        /// <typeparam name="M"></typeparam>
        /// <param name="msg"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool ParseStringToMessage<M>(string msg, out M message) where M : MessageBase
        {
            try
            {
                if (string.IsNullOrEmpty(msg))
                {
                    message = default(M);
                    return false;
                }

                message = JsonConvert.DeserializeObject<M>(msg);
                // MessageBase.Content is typed ContentData, so it is already built here; only its
                // inner object-typed Content needs the second pass. JSON "null" leaves message
                // null, so this line throws and the method returns false.
                IContentData contentData = message.Content;
                // Content flagged UnSerializable is left as the first pass produced it.
                if (contentData != null && !contentData.UnSerializable)
                {
                    DeserializeIMessage(contentData);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(nameof(MessageParser), nameof(ParseStringToMessage), $"exception={e.Message}");
                message = default(M);
                return false;
            }
        }
        #endregion
        #region 用于解析消息中传入的自定义对象
        /// <summary>
        /// Single pass only: object-typed members of T stay as raw JSON tokens, because no
        /// ContentType lookup is done.
        /// </summary>
        public static bool ParseStringToObject<T>(string msg, out T instance)
        {
            try
            {
                if (string.IsNullOrEmpty(msg))
                {
                    instance = default(T);
                    return false;
                }

                instance = JsonConvert.DeserializeObject<T>(msg);
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(nameof(MessageParser), nameof(ParseStringToObject), $"exception={e.Message}");
                instance = default(T);
                return false;
            }
        }
        #endregion
        #region Client端解析Service端传来的消息
        /// <summary>
        /// 解析Service端传过来的ClientMessageType相关的字符串
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool ParseStringToClientMessageCallback(string msg, out ClientMessageCallback message)
        {
            try
            {
                if (string.IsNullOrEmpty(msg))
                {
                    message = null;
                    return false;
                }
                message = JsonConvert.DeserializeObject<ClientMessageCallback>(msg);
                // The cast yields null only when the JSON was the literal null, and in that case
                // the method still returns true with a null message.
                IContentData imsg = message as IContentData;
                if (imsg != null && !imsg.UnSerializable)
                {
                    DeserializeIMessage(imsg);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(nameof(MessageParser), nameof(ParseStringToClientMessageCallback), $"exception={e.Message}");
                message = null;
                return false;
            }
        }
        #endregion
        #region Service端解析Client端传来的消息
        /// <summary>
        /// 解析Client端传过来的ServiceMessageType相关的字符串
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool ParseStringToServiceMessageCallback(string msg, out ServiceMessageCallback message)
        {
            try
            {
                if (string.IsNullOrEmpty(msg))
                {
                    message = null;
                    return false;
                }

                // Same two-pass flow as the client callback parser, applied to the service-side
                // callback type.
                message = JsonConvert.DeserializeObject<ServiceMessageCallback>(msg);
                IContentData imsg = message as IContentData;
                if (imsg != null && !imsg.UnSerializable)
                {
                    DeserializeIMessage(imsg);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(nameof(MessageParser), nameof(ParseStringToServiceMessageCallback), $"exception={e.Message}");
                message = null;
                return false;
            }
        }
        #endregion
        #region 辅助函数
        /// <summary>
        /// 将泛型为IMessage且ContentType字段未设置的IMessage对象转换成具体的对象, 如果装换失败则无法再使用该IMessage对象
        /// 例如: 解析Service端或者Client端传过来的消息时，由于Content对象是IMessage类型，所以在转化之前它只能保留JProperty类型
        ///       先解析出Message中的<see cref="IContentData.ContentType"/>然后就可以根据该字段进行解析了
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        static bool DeserializeIMessage(IContentData message)
        {
            if (message == null)
                return false;

            // A null ContentType makes MakeGenericMethod throw; the exception reaches the calling
            // parser, which returns false.
            Type type = message.ContentType;
            // The loop below closes the one-parameter generic overload over ContentType, e.g.
            // typeof(ContentData) yields DeserializeObject<ContentData>(string).
            var methods = typeof(JsonConvert).GetMethods(BindingFlags.Static | BindingFlags.Public)
                .Where(m => m.Name == nameof(JsonConvert.DeserializeObject) && m.IsGenericMethod);
            Type[] paramTypeList = { typeof(string) };
            MethodInfo method = null;
            foreach (var m in methods)
            {
                var methodParams = m.GetParameters();
                if (methodParams.Length == paramTypeList.Length)
                {
                    int i;
                    for (i = 0; i < methodParams.Length; ++i)
                    {
                        if (methodParams[i].ParameterType != paramTypeList[i])
                        {
                            break;
                        }
                    }

                    method = m.MakeGenericMethod(type);
                    if (method != null)
                        break;
                }

            }

            if (method != null)
            {
                // ToString on the first-pass token gives its JSON text; a null Content throws
                // here, and the caller reports false.
                object[] paramList = new object[] { message.Content.ToString() };
                // Content is replaced in place, so the caller's object now holds the typed value.
                message.Content = (object)method.Invoke(null, paramList);
                IContentData msg = message.Content as IContentData;
                // Recurses while the new value is itself IContentData and not flagged
                // UnSerializable. For example, a callback whose ContentType is ContentData gets a
                // ContentData, whose own Content is then converted by its own ContentType.
                return msg != null ? (msg.UnSerializable || DeserializeIMessage(msg)) : true;
            }

            // Reached only when no matching overload is found, leaving Content unchanged.
            return true;
        }
        #endregion
    }
}
