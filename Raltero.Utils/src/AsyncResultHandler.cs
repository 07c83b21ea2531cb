namespace Raltero.Utils
{
	/// <summary>
	/// Receives the outcome of an asynchronous call.
	/// </summary>
	public delegate void AsyncResultHandler(AsyncCallResult result);

	public delegate void AsyncResultHandler<T>(AsyncCallResult<T> result);

	public delegate void AsyncResultHandler<T, TData>(AsyncCallResult<T> result, TData userData);

	/// <summary>
	/// Receives the outcome of an asynchronous call together with the caller's data.
	/// </summary>
	public delegate void AsyncResultHandlerEx(AsyncCallResult result, object userData);
}
