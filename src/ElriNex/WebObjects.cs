/*
 * Scene component that serves as the entry point for web object requests. Its static Instance is
 * found lazily and cached. Each API method only builds a request object, whose constructor starts
 * the network work itself. CheckConfiguration extends the base check by requiring the instance to
 * exist and be active, because requests run their coroutines on it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ElriNex
{
	public class WebObjects : WebApi
	{
		#region Publics
		
		public delegate void WebObjectRequestCallback( WebObjectRequest request );

		static WebObjects _instance;

		/// <summary>
		/// The first access searches the scene and caches the result. While none is found, every
		/// access searches again and logs an error.
		/// </summary>
		public static WebObjects Instance
		{
			get
			{
				if ( _instance == null )
				{
					_instance = ( WebObjects ) FindObjectOfType ( typeof( WebObjects ) );
					
					if ( _instance == null )
					{
						SLog.e( "WebObjects::Instance_get - An instance of WebObjects is needed in the scene, but there is none." );
					}
				}
				return _instance;
			}
			set { _instance = value; }
		}
		
		#endregion

		#region MonoBehaviour

		void Start()
		{
			CheckConfiguration();
		}

		#endregion
		
		#region API functions

		public WebObjectCreateRequest CreateObject( WebObject localObject, Session session,
			WebObjects.WebObjectRequestCallback callback = null, object localObjref = null )
		{
			return new WebObjectCreateRequest( localObject, session, callback, localObjref );
		}
		
		public WebObjectUpdateRequest UpdateObject( WebObject localObject, Session session,
			WebObjects.WebObjectRequestCallback callback = null, object localObjref = null )
		{
			return new WebObjectUpdateRequest( localObject, session, callback, localObjref );
		}
		
		public WebObjectFetchRequest FetchObjects( List<WebObjectFilter> searchFilters, Session session,
			WebObjects.WebObjectRequestCallback callback = null, object localObjref = null )
		{
			return new WebObjectFetchRequest( searchFilters, session, callback, localObjref );
		}
		
		/// <summary>
		/// Wraps the single filter in a one-element list and uses the list overload.
		/// </summary>
		public WebObjectFetchRequest FetchObjects( WebObjectFilter searchFilter, Session session,
			WebObjects.WebObjectRequestCallback callback = null, object localObjref = null )
		{
			List<WebObjectFilter> filters = new List<WebObjectFilter>{ searchFilter };
			return FetchObjects( filters, session, callback, localObjref );
		}
		
		#endregion
		
		#region Overrides

		/// <summary>
		/// The base check runs first. An inactive GameObject also fails, because Unity cannot start
		/// coroutines on it.
		/// </summary>
		public override bool CheckConfiguration()
		{
			bool configurationOk = base.CheckConfiguration();
			
			if ( Instance == null )
			{
				SLog.e( "WebObjects::CheckConfiguration - WebObjects instance does not exist! API won't work." );
				configurationOk = false;
			}
			else if ( !Instance.gameObject.activeInHierarchy )
			{
				SLog.e( "WebObjects::CheckConfiguration - WebObjects instance at '" +
							Instance.transform.GetPath() + "' is not active! API won't work." );
				configurationOk = false;
			}

			return configurationOk;
		}
		
		#endregion
	}
}
