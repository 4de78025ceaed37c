/*
 * Base for score requests, with shared callback, retry and response handling. It runs its
 * coroutines on the WebScores instance, which is looked up lazily.
 */
using System.Collections;
using UnityEngine;

namespace ElriNex
{
	public abstract class WebScoresRequest : WebApiRequest
	{
		private WebScores _api = null;

		protected WebScoresRequest()
		{
		}

		protected WebScores Api
		{
			get
			{
				if ( _api == null )
				{
					_api = WebScores.Instance;
				}
				return _api;
			}
		}

		public WebScores.WebScoresCallback Callback { get; protected set; }

		protected void InvokeCallback()
		{
			if ( Callback != null )
			{
				Callback( this );
			}
		}
		
		/// <summary>
		/// The retry runs after the given delay, counts the attempt and then reruns MakeRequest
		/// from the start.
		/// </summary>
		public override void Retry( float retryDelay = 0 )
		{
			Api.StartCoroutine( RetryRoutine( retryDelay ) );
		}

		private IEnumerator RetryRoutine( float retryDelay )
		{
			if ( retryDelay > 0 )
			{
				yield return new WaitForSeconds( retryDelay );
			}

			RetryCount++;
			Api.StartCoroutine( MakeRequest() );
		}
		
		/// <summary>
		/// On failure, Result is set and the method returns early. On success, Result is left to
		/// ParseResponseObject. Yielding WWWRequest waits for the download to finish.
		/// </summary>
		protected IEnumerator HandleRequest()
		{
			if ( WWWRequest == null )
			{
				SLog.e( "WebApiRequest::HandleRequest - www request is null! This is unexpected, reporting internal failure." );
				Result = RequestResult.ClientError;
				yield break;
			}

			yield return WWWRequest;

			if ( !string.IsNullOrEmpty( WWWRequest.error ) )
			{
				Result = RequestResult.RequestError;
				yield break;
			}

			yield return Api.StartCoroutine(ParseResponseObject( Api ) );
		}
	}
}
