/*
 * Wraps coroutines, web requests and timed interpolation as Unity Awaitable methods that poll once
 * per frame with Awaitable.NextFrameAsync and check an optional AwaitableCancelToken. The web
 * downloads start a UnityWebRequest and poll until it is done. They abort on cancellation or when
 * an unscaled-time limit passes, and report any failure as an empty string or null; the generic
 * overloads then parse the text with JsonUtility. Every interpolation overload funnels into one of
 * two core Do_Lerp loops, one driven by a FrankMath ease function and one by an AnimationCurve.
 * Wrappers map the factor those loops produce onto floats, vectors, angles, colors or
 * RoutineBlocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace MiriNor
{
    /// <summary>
    /// Awaitable中, await类型是返回值是IEnumerator的函数
    /// </summary>
    public static class Awaitables
    {
        /// <summary>
        /// Starts the routine through Coroutines.PlayCoroutine with a completion callback, then
        /// polls that callback's flag once per frame. If the callback has already run before the
        /// loop is reached, no frame is awaited at all.
        /// </summary>
        public static async Awaitable Do_PlayRoutine(IEnumerator routine, AwaitableCancelToken cancelToken = null)
        {
            // Captured by the completion lambda, so the coroutine and this loop share the same
            // variable.
            var isDone = false;
            var coroutine = Coroutines.PlayCoroutine(routine, () => isDone = true);
            while (!isDone)
            {
                await Awaitable.NextFrameAsync();
                // Cancellation is only checked after a frame has passed, so even an already
                // cancelled token lets one frame go by before Coroutines.StopCoroutine is called.
                if (cancelToken != null && cancelToken.Get_IsCancelled())
                {
                    Coroutines.StopCoroutine(coroutine);
                    break;
                }
            }
        }

        /// <summary>
        /// 从StreamingAssets文件夹中异步下载文件
        /// 会自动添加上StreamingAssets的根路径
        /// </summary>
        /// <param name="fileName">文件名 例如: "Config.json"</param>
        /// <typeparam name="T">返回值类型</typeparam>
        /// <returns></returns>
        public static async Awaitable<T> Do_DownloadFromStreamingAssets<T>(string fileName, AwaitableCancelToken cancelToken = null)
        {
            // An empty or null string from a timeout, cancellation or failed request yields
            // default(T) instead of being handed to JsonUtility.
            var jsonStr = await Do_DownloadFromStreamingAssets(fileName, cancelToken);
            return string.IsNullOrEmpty(jsonStr) ? default : JsonUtility.FromJson<T>(jsonStr);
        }

        public static async Awaitable<string> Do_DownloadFromStreamingAssets(string fileName, AwaitableCancelToken cancelToken = null)
        {
            var path = $"{Application.streamingAssetsPath}/{fileName}";
            // On iOS and on macOS player and editor, the file is read synchronously from disk.
            // That path ignores the cancel token and the time limit, and File.ReadAllText throws
            // on a missing file instead of returning an empty string.
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer ||
                Application.platform == RuntimePlatform.OSXEditor)
                return File.ReadAllText(path);
            // Every other platform goes through the web request path with its default 5 second
            // limit.
            return await Do_Download(path, cancelToken: cancelToken);
        }

        /// <summary>
        /// 从网络异步下载字符串
        /// </summary>
        /// <param name="url"> url </param>
        /// <param name="maxWaitTime"> 最大等待时间，超过这个时间就会abort </param>
        /// <returns></returns>
        public static async Awaitable<string> Do_Download(string url, float maxWaitTime = 5, AwaitableCancelToken cancelToken = null)
        {
            var request = UnityWebRequest.Get(url);
            // Unscaled time keeps the limit in real seconds, so the timeout still fires when
            // Time.timeScale is 0.
            var timer = Time.unscaledTime;
            // The returned operation is not awaited; completion is detected by polling
            // request.isDone below.
            request.SendWebRequest();

            // A fresh token lets the loop call Get_IsCancelled without a null check.
            cancelToken ??= new AwaitableCancelToken();
            while (!request.isDone)
            {
                await Awaitable.NextFrameAsync();
                // The limit is checked once per frame, so it can overshoot by up to one frame.
                // Example: started at unscaled time 10.0 with maxWaitTime 5, the frame at 15.02
                // gives 5.02 >= 5 and aborts. A maxWaitTime of 0 or less aborts after the first
                // frame unless the request is already done.
                if (cancelToken.Get_IsCancelled() || Time.unscaledTime - timer >= maxWaitTime)
                {
                    request.Abort();
                    request.Dispose();
                    // The caller gets the same empty string for a timeout, a cancellation, a
                    // failed request or a successful empty body.
                    return string.Empty;
                }
            }

            // Any result other than Success, such as a connection or protocol error, falls through
            // to the empty return.
            if (request.result == UnityWebRequest.Result.Success)
            {
                // The text is read before Dispose, because disposing the request also releases its
                // download handler.
                var text = request.downloadHandler.text;
                request.Dispose();
                return text;
            }

            request.Dispose();
            return string.Empty;
        }

        /// <summary>
        /// 从网络异步下载并序列化成实例
        /// </summary>
        /// <param name="url"> url </param>
        /// <param name="maxWaitTime"> 最大等待时间，超过这个时间就会abort </param>
        /// <returns></returns>
        public static async Awaitable<T> Do_Download<T>(string url, float maxWaitTime = 5, AwaitableCancelToken cancelToken = null)
        {
            // Same empty-string check as the StreamingAssets overload, so a failed download
            // returns default(T).
            var jsonStr = await Do_Download(url, maxWaitTime, cancelToken);
            return string.IsNullOrEmpty(jsonStr) ? default : JsonUtility.FromJson<T>(jsonStr);
        }

        /// <summary>
        /// 从网络异步下载一个图片
        /// </summary>
        /// <param name="url"> 图片url </param>
        /// <param name="maxWaitTime"> 最大等待时间，超过这个时间就会abort </param>
        /// <returns></returns>
        public static async Awaitable<Texture2D> Do_DownloadTexture(string url, float maxWaitTime = 5, AwaitableCancelToken cancelToken = null)
        {
            // UnityWebRequestTexture attaches a DownloadHandlerTexture, which
            // DownloadHandlerTexture.GetContent reads below.
            var request = UnityWebRequestTexture.GetTexture(url);
            var timer = Time.unscaledTime;
            request.SendWebRequest();

            cancelToken ??= new AwaitableCancelToken();
            while (!request.isDone)
            {
                await Awaitable.NextFrameAsync();
                // Same cancel and unscaled timeout rule as Do_Download, but failure is reported as
                // null.
                if (cancelToken.Get_IsCancelled() || Time.unscaledTime - timer >= maxWaitTime)
                {
                    request.Abort();
                    request.Dispose();
                    return null;
                }
            }

            if (request.result == UnityWebRequest.Result.Success)
            {
                // The texture is extracted before the request is disposed.
                var texture = DownloadHandlerTexture.GetContent(request);
                request.Dispose();
                return texture;
            }

            request.Dispose();
            return null;
        }

        /// <summary>
        /// 从网络异步下载Bytes
        /// </summary>
        /// <param name="url"></param>
        /// <param name="maxWaitTime"></param>
        /// <returns></returns>
        public static async Awaitable<byte[]> Do_DownloadBytes(string url, float maxWaitTime = 5, AwaitableCancelToken cancelToken = null)
        {
            // A plain GET whose raw body is returned instead of decoded text.
            var request = UnityWebRequest.Get(url);
            var timer = Time.unscaledTime;
            request.SendWebRequest();

            cancelToken ??= new AwaitableCancelToken();
            while (!request.isDone)
            {
                await Awaitable.NextFrameAsync();
                // Same cancel and timeout rule as Do_Download; failures give null rather than an
                // empty array.
                if (cancelToken.Get_IsCancelled() || Time.unscaledTime - timer >= maxWaitTime)
                {
                    request.Abort();
                    request.Dispose();
                    return null;
                }
            }

            if (request.result == UnityWebRequest.Result.Success)
            {
                // The data array is taken before Dispose releases the download handler.
                var bytes = request.downloadHandler.data;
                request.Dispose();
                return bytes;
            }

            request.Dispose();
            return null;
        }

        //==============================Lerp=============================

        /// <summary>
        /// 异步插值
        /// </summary>
        /// <param name="onLerp"></param>
        /// <param name="lerpTime"></param>
        /// <param name="easeType"></param>
        /// <param name="calculateType"></param>
        /// <returns></returns>
        public static async Awaitable Do_Lerp(
            Coroutines.FloatChange onLerp, float lerpTime, EaseType easeType, CalculateType calculateType = default,
            AwaitableCancelToken cancelToken = null)
        {
            // The returned function maps normalized time to the factor passed to onLerp.
            var lerpMethod = FrankMath.CalcMethod(easeType, calculateType);

            var timer = 0f;
            // Each pass reports the factor for the current progress, waits a frame, then advances
            // by Coroutines.Get_DeltaTime(calculateType). Example: lerpTime 1 with frames of 0.4
            // feeds the ease 0, 0.4 and 0.8; the timer then reaches 1.2, exits, and 1 is sent. A
            // lerpTime of 0 or less skips the loop and sends 1 immediately with no frame wait.
            while (timer < lerpTime)
            {
                var t = lerpMethod(timer / lerpTime);
                onLerp?.Invoke(t);
                await Awaitable.NextFrameAsync();
                timer += Coroutines.Get_DeltaTime(calculateType);

                // Returning here skips the final call, so a cancelled lerp stays at its last
                // partial value.
                if (cancelToken != null && cancelToken.Get_IsCancelled())
                    return;
            }

            // The final call sends exactly 1, not lerpMethod(1), so the end value does not depend
            // on the ease function.
            onLerp?.Invoke(1f); //先把结果丢过去
        }

        /// <summary>
        /// 异步插值
        /// </summary>
        /// <param name="onLerp"></param>
        /// <param name="lerpTime"></param>
        /// <param name="lerpCurve"></param>
        /// <returns></returns>
        public static async Awaitable Do_Lerp(Coroutines.FloatChange onLerp, float lerpTime, AnimationCurve lerpCurve,
            AwaitableCancelToken cancelToken = null)
        {
            var timer = 0f;
            // Same loop shape as the ease version, but the factor comes from the curve and the
            // timer always advances by scaled Time.deltaTime.
            while (timer < lerpTime)
            {
                var t = lerpCurve.Evaluate(timer / lerpTime);
                onLerp?.Invoke(t);
                await Awaitable.NextFrameAsync();
                timer += Time.deltaTime;

                if (cancelToken != null && cancelToken.Get_IsCancelled())
                    return;
            }

            // A raw 1 is sent rather than lerpCurve.Evaluate(1), so a curve that ends below or
            // above 1 jumps on the last call.
            onLerp?.Invoke(1f); //先把结果丢过去
        }

        public static async Awaitable Do_FloatLerp(
            Coroutines.FloatChange onFloatChange, float startValue, float endValue, float lerpTime, EaseType easeType,
            CalculateType calculateType = default, AwaitableCancelToken cancelToken = null)
        {
            // LerpUnclamped lets ease factors outside 0..1 overshoot past startValue or endValue.
            await Do_Lerp(f => { onFloatChange.Invoke(Mathf.LerpUnclamped(startValue, endValue, f)); }, lerpTime,
                easeType, calculateType, cancelToken);
        }

        public static async Awaitable Do_FloatLerp(Coroutines.FloatChange onFloatChange, float startValue,
            float endValue, float lerpTime, AnimationCurve lerpCurve, AwaitableCancelToken cancelToken = null)
        {
            // Curve values outside 0..1 likewise overshoot the endpoints.
            await Do_Lerp(f => { onFloatChange.Invoke(Mathf.LerpUnclamped(startValue, endValue, f)); }, lerpTime,
                lerpCurve, cancelToken);
        }

        public static async Awaitable Do_Vector2Lerp(
            Coroutines.Vector2Change onVector2Change,
            Vector2 startValue, Vector2 endValue,
            float lerpTime, EaseType easeType, CalculateType calculateType = default, AwaitableCancelToken cancelToken = null)
        {
            // Each component is interpolated unclamped with the same factor.
            await Do_Lerp(
                f => { onVector2Change.Invoke(Vector2.LerpUnclamped(startValue, endValue, f)); }, lerpTime,
                easeType, calculateType, cancelToken);
        }

        public static async Awaitable Do_Vector2Lerp(
            Coroutines.Vector2Change onVector2Change,
            Vector2 startValue, Vector2 endValue,
            float lerpTime, AnimationCurve lerpCurve, AwaitableCancelToken cancelToken = null)
        {
            // Same component-wise unclamped mapping, driven by the curve.
            await Do_Lerp(
                f => { onVector2Change.Invoke(Vector2.LerpUnclamped(startValue, endValue, f)); }, lerpTime,
                lerpCurve, cancelToken);
        }

        public static async Awaitable Do_Vector3Lerp(
            Coroutines.Vector3Change onVector3Change,
            Vector3 startValue, Vector3 endValue,
            float lerpTime, EaseType easeType, CalculateType calculateType = default, AwaitableCancelToken cancelToken = null)
        {
            // The Vector3 form of the unclamped mapping, driven by the ease function.
            await Do_Lerp(
                f => { onVector3Change.Invoke(Vector3.LerpUnclamped(startValue, endValue, f)); }, lerpTime,
                easeType, calculateType, cancelToken);
        }

        public static async Awaitable Do_Vector3Lerp(
            Coroutines.Vector3Change onVector3Change,
            Vector3 startValue, Vector3 endValue,
            float lerpTime, AnimationCurve lerpCurve, AwaitableCancelToken cancelToken = null)
        {
            // The Vector3 form of the unclamped mapping, driven by the curve.
            await Do_Lerp(
                f => { onVector3Change.Invoke(Vector3.LerpUnclamped(startValue, endValue, f)); }, lerpTime,
                lerpCurve, cancelToken);
        }

        /// <summary>
        /// 角度插值
        /// </summary>
        /// <param name="onAngleChange"></param>
        /// <param name="startAngle"></param>
        /// <param name="endAngle"></param>
        /// <param name="lerpTime"></param>
        /// <param name="easeType"></param>
        /// <param name="calculateType"></param>
        /// <returns></returns>
        public static async Awaitable Do_AngleLerp(Coroutines.FloatChange onAngleChange, float startAngle,
            float endAngle, float lerpTime, EaseType easeType, CalculateType calculateType = default,
            AwaitableCancelToken
                cancelToken
                = null)
        {
            // Mathf.LerpAngle takes the shortest way around 360 degrees and clamps the factor, so
            // overshooting eases do not pass endAngle. Example: 350 to 10 moves 20 degrees through
            // 0, not 340 degrees back.
            await Do_Lerp(f => { onAngleChange.Invoke(Mathf.LerpAngle(startAngle, endAngle, f)); }, lerpTime,
                easeType,
                calculateType, cancelToken);
        }

        /// <summary>
        /// 角度插值
        /// </summary>
        /// <param name="onAngleChange"></param>
        /// <param name="startAngle"></param>
        /// <param name="endAngle"></param>
        /// <param name="lerpTime"></param>
        /// <param name="lerpCurve"></param>
        /// <returns></returns>
        public static async Awaitable Do_AngleLerp(Coroutines.FloatChange onAngleChange, float startAngle,
            float endAngle, float lerpTime, AnimationCurve lerpCurve, AwaitableCancelToken cancelToken = null)
        {
            // The same shortest-path, clamped angle mapping, driven by the curve.
            await Do_Lerp(f => { onAngleChange.Invoke(Mathf.LerpAngle(startAngle, endAngle, f)); }, lerpTime,
                lerpCurve, cancelToken);
        }

        public static async Awaitable Do_AngleLerp(Coroutines.Vector3Change onAngleChange, float startAngle,
            float endAngle, Vector3 axis, float lerpTime, EaseType easeType, CalculateType calculateType = default,
            AwaitableCancelToken cancelToken = null)
        {
            // Scales the axis by the current angle. Example: axis (0,0,1) at angle 90 gives
            // (0,0,90).
            await Do_AngleLerp(a => { onAngleChange.Invoke(a * axis); }, startAngle, endAngle, lerpTime, easeType,
                calculateType, cancelToken);
        }


        public static async Awaitable Do_AngleLerp(Coroutines.Vector3Change onAngleChange, float startAngle,
            float endAngle, Vector3 axis, float lerpTime, AnimationCurve lerpCurve,
            AwaitableCancelToken cancelToken = null)
        {
            // Same axis scaling, built on the curve-driven scalar angle lerp.
            await Do_AngleLerp(a => { onAngleChange.Invoke(a * axis); }, startAngle, endAngle, lerpTime, lerpCurve,
                cancelToken);
        }

        /// <summary>
        /// 颜色插值
        /// </summary>
        /// <param name="onColorChange"></param>
        /// <param name="startValue"></param>
        /// <param name="endValue"></param>
        /// <param name="lerpTime"></param>
        /// <param name="easeType"></param>
        /// <param name="calculateType"></param>
        /// <returns></returns>
        public static async Awaitable Do_ColorLerp(Coroutines.ColorChange onColorChange,
            Color startValue, Color endValue, float lerpTime, EaseType easeType, CalculateType calculateType = default,
            AwaitableCancelToken cancelToken = null)
        {
            // Channels, including alpha, are interpolated unclamped with the same factor.
            await Do_Lerp(f => { onColorChange.Invoke(Color.LerpUnclamped(startValue, endValue, f)); }, lerpTime,
                easeType, calculateType, cancelToken);
        }

        /// <summary>
        /// 颜色插值
        /// </summary>
        /// <param name="onColorChange"></param>
        /// <param name="startValue"></param>
        /// <param name="endValue"></param>
        /// <param name="lerpTime"></param>
        /// <param name="lerpCurve"></param>
        /// <returns></returns>
        public static async Awaitable Do_ColorLerp(Coroutines.ColorChange onColorChange,
            Color startValue, Color endValue, float lerpTime, AnimationCurve lerpCurve,
            AwaitableCancelToken cancelToken = null)
        {
            // The curve-driven color version; curve values outside 0..1 push channels past the
            // endpoints.
            await Do_Lerp(f => { onColorChange.Invoke(Color.LerpUnclamped(startValue, endValue, f)); }, lerpTime,
                lerpCurve, cancelToken);
        }

        /// <summary>
        /// 在一段时间内按照比例插值一堆RoutineBlock
        /// </summary>
        /// <param name="time">总时间</param>
        /// <param name="routineBlocks">要插值的</param>
        /// <returns></returns>
        public static async Awaitable Do_RoutineBlocksLerp(float time, EaseType easeType, CalculateType calculateType,
            AwaitableCancelToken cancelToken = null, params RoutineBlock[] routineBlocks)
        {
            // Every block receives the same factor on the same frame, so all blocks move in
            // lockstep. With params, cancelToken must be given positionally before the blocks.
            await Do_Lerp(f =>
            {
                foreach (var block in routineBlocks)
                {
                    block.Lerp(f);
                }
            }, time, easeType, calculateType, cancelToken);
        }

        public static async Awaitable Do_RoutineBlocksLerp(float time, AnimationCurve lerpCurve,
            AwaitableCancelToken cancelToken = null, params RoutineBlock[] routineBlocks)
        {
            // Same lockstep update, driven by the curve and scaled delta time.
            await Do_Lerp(f =>
            {
                foreach (var block in routineBlocks)
                {
                    block.Lerp(f);
                }
            }, time, lerpCurve, cancelToken);
        }

        /// <summary>
        /// 在一段时间内按照比例插值一堆RoutineBlock
        /// </summary>
        /// <param name="time">总时间</param>
        /// <param name="routineBlocks">要插值的</param>
        /// <returns></returns>
        public static async Awaitable Do_RoutineBlocksLerp(float time, EaseType easeType, CalculateType calculateType,
            IEnumerable<RoutineBlock> routineBlocks, AwaitableCancelToken cancelToken = null)
        {
            // The sequence is enumerated anew on every frame, so a lazy IEnumerable is
            // re-evaluated each time.
            await Do_Lerp(f =>
            {
                foreach (var block in routineBlocks)
                {
                    block.Lerp(f);
                }
            }, time, easeType, calculateType, cancelToken);
        }

        public static async Awaitable Do_RoutineBlocksLerp(float time, AnimationCurve lerpCurve,
            IEnumerable<RoutineBlock> routineBlocks, AwaitableCancelToken cancelToken = null)
        {
            // The curve version also re-enumerates the sequence on each frame and ends with a
            // factor of exactly 1.
            await Do_Lerp(f =>
            {
                foreach (var block in routineBlocks)
                {
                    block.Lerp(f);
                }
            }, time, lerpCurve, cancelToken);
        }
    }
}
