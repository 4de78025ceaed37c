/*
 * Fetches scores from the web scores server through the Api object, which hosts its coroutines.
 * The constructor stores the filters and callback and starts MakeRequest, which builds the query
 * URL, turns each filter into a map of short field names, serializes those maps to JSON, adds a
 * SHA1 checksum of the app key joined to that JSON, and posts the form. HandleRequest then runs
 * the base response handling and turns the response's scores, grouped by score type, into WebScore
 * objects in Scores. Every early exit and the normal end call InvokeCallback after setting or
 * keeping Result.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using MiniJSON;

namespace ElriNex
{
    /// <summary>
    /// A request that will fetch score from the web scores server.
    /// </summary>
    public class ScoresFetchRequest : WebScoresRequest
    {
        /// <summary>
        /// The request starts itself, so the filters and callback are assigned before MakeRequest
        /// is launched; the caller learns the outcome only through the callback.
        /// </summary>
        public ScoresFetchRequest( List<WebScoresFilter> fetchFilters, WebScores.WebScoresCallback callback )
        {
            this.Filters = fetchFilters;
            this.Callback = callback;
            
            this.Api.StartCoroutine( MakeRequest() );
        }
        
        /// <summary>
        /// Null when the response has no scores entry or it is null; an empty list when it is an
        /// object with no score types; after a parse failure it keeps the entries added before the
        /// failing one.
        /// </summary>
        public List<WebScore> Scores
        {
            get;
            private set;
        }

        public List<WebScoresFilter> Filters
        {
            get;
            private set;
        }
        
        protected override IEnumerator MakeRequest()
        {
            this.ResetRequest();
            
            // Check webscores configuration
            if ( !this.Api.CheckConfiguration() )
            {
                // A bad configuration stops before any URL or network request is built, and the
                // callback still fires with ClientError.
                SLog.e( "ScoresFetchRequest::MakeRequest - invalid configuration, reporting client error." );
                this.Result = WebApiRequest.RequestResult.ClientError;
                this.InvokeCallback(); 
                yield break;
            }
            
            // fetchptimes is 1 or 0 from the Api's fetchPerformTimes flag; the response handling
            // accepts entries with or without pt, so either setting parses.
            string url = this.Api.ServerEndPoint + "?gid=" + this.Api.appId + "&ver=" + this.Api.appVersion +
                          "&action=fetch&fetchptimes=" + (this.Api.fetchPerformTimes ? 1 : 0).ToString();

            // Compile JSON filters for this request
            List<object> reqFilters = new List<object>();
            // Each filter becomes one map of strings; list fields are joined with commas and sent
            // only when non-empty, and every other field only when set, so a filter with nothing
            // set serializes as an empty object. For example scoreTypes holding a and b gives scts
            // a,b.
            foreach ( WebScoresFilter filter in this.Filters )
            {
                Dictionary<string, string> filterDef = new Dictionary<string, string>();

                // Write score type filtering
                if ( filter.scoreTypes != null && filter.scoreTypes.Count > 0 )
                    filterDef[ "scts" ] = string.Join( ",", filter.scoreTypes.ToArray() );
                
                // Write player filtering
                if ( filter.playerIds != null && filter.playerIds.Count > 0 )
                    filterDef[ "pids" ] = string.Join( ",", filter.playerIds.ToArray() );

                // Excluded player ids use their own key, epids, alongside any pids list.
                if ( filter.excludedPlayerIds != null && filter.excludedPlayerIds.Count > 0 )
                    filterDef[ "epids" ] = string.Join( ",", filter.excludedPlayerIds.ToArray() );
                
                // Write word filter, if any.
                if ( filter.scoreTypesLike != null && filter.scoreTypesLike.Count > 0 )
                    filterDef[ "sct_likes" ] = string.Join( ",", filter.scoreTypesLike.ToArray() );

                // Write sorting
                if ( filter.orderby != WebScoresFilter.OrderbyField.None )
                {
                    // Set all specified ordering options.
                    filterDef[ "order_by" ] = ((int) filter.orderby) + "";
                    // Enums go out as their integer values, and ordering is sent only together
                    // with order_by, never when orderby is None.
                    filterDef[ "ordering" ] = ((int) filter.ordering) + "";     
                }

                // Write score limiting.
                if ( filter.limit != 0 )
                    filterDef[ "limit" ] = filter.limit + "";
                
                // Write performance time limits.
                if ( filter.maxPTime.HasValue )
                    filterDef[ "maxpt" ] = filter.maxPTime.Value.ToString( "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture );

                // Both time bounds use a fixed year-month-day 24-hour pattern in the invariant
                // culture and are formatted as given, with no conversion to UTC.
                if ( filter.minPTime.HasValue )
                    filterDef[ "minpt" ] = filter.minPTime.Value.ToString( "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture );
                
                // Limit scores between min and max?
                if ( filter.maxScore.HasValue )
                    filterDef[ "maxs" ] = filter.maxScore.Value.ToString( CultureInfo.InvariantCulture );
                
                // Score bounds are formatted in the invariant culture, so a fractional bound is
                // sent with a dot whatever the device locale.
                if ( filter.minScore.HasValue )
                    filterDef[ "mins" ] = filter.minScore.Value.ToString( CultureInfo.InvariantCulture );
                
                // Attach filter
                reqFilters.Add( filterDef );
                
                // Yields one frame per filter, spreading the work of long filter lists across
                // frames.
                yield return true;
            }
            
            // Waits for the serialization coroutine, then reads its output from SentObject; a null
            // there means serialization failed.
            yield return this.Api.StartCoroutine( this.SerializeSentObject( reqFilters ) );
            string filtersJSON = this.SentObject;
            
            if ( filtersJSON == null )
            {
                SLog.e( "ScoresFetchRequest::MakeRequest - could not serialize filters, reporting client error." );
                this.Result = WebApiRequest.RequestResult.ClientError;
                this.InvokeCallback();
                yield break;
            }

            // Compile the form data to be sent.
            WWWForm form = new WWWForm();
            form.AddField( "filters", filtersJSON );                    // Serialized filters
            // The checksum covers the app key, a colon and the exact JSON placed in the filters
            // field, so that field must be sent unchanged.
            string filtersSHA1 = Crypt.sha1( this.Api.appKey + ":" + filtersJSON ); // SHA1 filters
            form.AddField( "fcs", filtersSHA1 );

            // Submit the form to the backend and wait for response.
            this.WWWRequest = new WWW( url, form );
            // HandleRequest is started and not waited on, so MakeRequest finishes here while the
            // response is handled in its own coroutine.
            this.Api.StartCoroutine( this.HandleRequest() );
        }
        
        /// <summary>
        /// After the base handling, a Result still Undetermined is treated as no error so far, and
        /// ResponseObject is read as the parsed reply.
        /// </summary>
        private IEnumerator HandleRequest()
        {
            // Basic handling
            yield return base.HandleRequest();
            
            // Check if the handling was succesful
            if ( this.Result != RequestResult.Undetermined )
            {
                // Result was already set by the base handling; it is only reported here.
                this.InvokeCallback();
                yield break;
            }
            
            // Check if we had no scores.
            if ( !this.ResponseObject.ContainsKey( "scores" ) || this.ResponseObject[ "scores" ] == null )
            {
                // A missing or null scores entry counts as success with Scores null, not an empty
                // list, so callbacks must check for null.
                this.Scores = null;
                this.Result = WebApiRequest.RequestResult.Ok;
                this.InvokeCallback();
                yield break;
            }

            // Check response object validity.
            Dictionary<string, object> responseScoresDict =
                this.ResponseObject[ "scores" ] as Dictionary<string, object>;
            
            // The scores entry exists but is not a JSON object, for example an array, so the
            // response is rejected.
            if ( responseScoresDict == null )
            {
                SLog.e( "ScoresFetchRequest::HandleRequest - could not parse scores from response '" + this.WWWRequest.text + "'" );
                this.Result = WebApiRequest.RequestResult.InvalidResponse;
                this.InvokeCallback();
                yield break;
            }

            // We have the scores, deserialize them one by one.
            this.Scores = new List<WebScore>();
            // Keys are score types, each holding a list of entries; the direct casts below throw
            // an InvalidCastException instead of setting Result when a value has another shape.
            foreach ( string scoreType in responseScoresDict.Keys )
            {
                List<object> responseScoresObject = (List<object>) responseScoresDict[ scoreType ];  
                // Position within the current score type's list, used only in log messages; it
                // restarts at zero for each type.
                int objectIndex = 0;
                foreach ( object scoresInfo in responseScoresObject )
                {
                    Dictionary<string, object> infoDict = (Dictionary<string, object>) scoresInfo;
                    
                    // Nullable to make sure that client did not modify response in the middle!
                    object playerId = null;
                    object playerName = null;
                    object scoreStr = null;
                    object perfTimeStr = null;
    
                    // Attempt to read in PID:
                    bool ok = infoDict.TryGetValue( "pid", out playerId );
                    // A key present with a null value passes this check; pid and pname then end up
                    // null in the WebScore, while a null s fails the float parse below.
                    if ( !ok )
                    {
                        SLog.e( "ScoresFetchRequest::HandleRequest - JSON object at index " + objectIndex + " misses element pid (player id). JSON Response: " + this.WWWRequest.text );
                        this.Result = WebApiRequest.RequestResult.InvalidResponse;
                        this.InvokeCallback();
                        yield break;
                    }
    
                    // Attempt to read in name;
                    ok = infoDict.TryGetValue( "pname", out playerName);
                    if ( !ok )
                    {
                        SLog.e( "ScoresFetchRequest::HandleRequest - JSON object at index " + objectIndex + " misses element pname (player name). JSON Response: " + this.WWWRequest.text );
                        this.Result = WebApiRequest.RequestResult.InvalidResponse;
                        this.InvokeCallback();
                        yield break;
                    }
    
                    // Attempt to read in score:
                    ok = infoDict.TryGetValue( "s", out scoreStr );
                    if ( !ok )
                    {
                        SLog.e( "ScoresFetchRequest::HandleRequest - JSON object at index " + objectIndex + " misses element s (score). JSON Response: " + this.WWWRequest.text );
                        this.Result = WebApiRequest.RequestResult.InvalidResponse;
                        this.InvokeCallback();
                        yield break;
                    }

                    // If we have perform times attached, then read those too.
                    if ( infoDict.ContainsKey( "pt" ) )
                    {
                        // Attempt to read in pt for create/perform time.
                        ok = infoDict.TryGetValue( "pt", out perfTimeStr );
                        if ( !ok )
                        {
                            SLog.e( "ScoresFetchRequest::HandleRequest - JSON object at index " + objectIndex + " contains invalid pt (perform time). JSON Response: " + this.WWWRequest.text );
                            this.Result = WebApiRequest.RequestResult.InvalidResponse;
                            this.InvokeCallback();
                            yield break;
                        }
                    }
                    
                    // Attempt to parse the score as a float
                    float score = 0.0f;
                    // The score must arrive as a JSON string; a numeric JSON value fails the
                    // string cast with an exception. The parse uses the invariant culture, so the
                    // decimal separator is always a dot.
                    ok = float.TryParse( (string) scoreStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out score );
                    // With these styles, an s of 1,234.5 parses to 1234.5 and 1e3 to 1000; a comma
                    // meant as a decimal separator is read as a thousands separator, so 1,5
                    // becomes 15.
                    if ( !ok )
                    {
                        SLog.e( "ScoresFetchRequest::HandleRequest - could not parse float score from s '" + (string) scoreStr + "' in JSON object at index " + objectIndex + ". JSON Response: " + this.WWWRequest.text );
                        this.Result = WebApiRequest.RequestResult.InvalidResponse;
                        this.InvokeCallback();
                        yield break;
                    }

                    // Attempt to parse the perform time in UTC time
                    DateTime perfTime;
                    // A missing or empty pt falls back to the device's current local time; a pt
                    // that is not a JSON string makes this cast throw.
                    if ( string.IsNullOrEmpty( (string) perfTimeStr ) )
                    {
                        // No perform time given, must be the old version of score server!
                        perfTime = DateTime.Now;
                    }
                    else
                    {
                        // The pattern matches the one used for filter times; DateTimeStyles.None
                        // leaves the result's Kind unspecified, with no UTC conversion.
                        ok = DateTime.TryParseExact( (string) perfTimeStr,
                                                     "yyyy-MM-dd HH:mm:ss",
                                                     CultureInfo.InvariantCulture,
                                                     DateTimeStyles.None,
                                                     out perfTime );
                        if ( !ok )
                        {
                            SLog.e( "ScoresFetchRequest::HandleRequest - could not parse perform time from pt '" + (string) perfTimeStr + "' in JSON object at index " + objectIndex + ". JSON Response: " + this.WWWRequest.text );
                            this.Result = WebApiRequest.RequestResult.InvalidResponse;
                            this.InvokeCallback();
                            yield break;
                        }
                    }
                    
                    // Check app data attached
                    object appDataStr = null;
                    // App data is optional; when d is absent, appDataStr stays null and no data is
                    // deserialized.
                    if ( infoDict.ContainsKey( "d" ) )
                    {
                        // Attempt to read in d for application data.
                        ok = infoDict.TryGetValue( "d", out appDataStr );
                        if ( !ok )
                        {
                            SLog.e( "ScoresFetchRequest::HandleRequest - invalid app data in JSON object at index " + objectIndex + ". JSON Response: " + this.WWWRequest.text );
                            this.Result = WebApiRequest.RequestResult.InvalidResponse;
                            this.InvokeCallback();
                            yield break;
                        }
                    }

                    // Create the web score that we read without appdata.
                    WebScore scoreInfo = new WebScore();
                    // The score type comes from the enclosing dictionary key, not from the entry
                    // itself.
                    scoreInfo.scoreType = scoreType;
                    scoreInfo.playerId = (string) playerId;
                    scoreInfo.playerName = (string) playerName;
                    scoreInfo.score = score;
                    scoreInfo.performTime = perfTime;
                    // Records when this client parsed the entry, in local time, not a time sent by
                    // the server.
                    scoreInfo.ServerSyncTime = DateTime.Now;
                    
                    // Can we deserialize application data?
                    if ( !string.IsNullOrEmpty( (string) appDataStr ) )
                    {
                        // d must be a JSON string holding serialized JSON; a non-string value
                        // makes this cast throw.
                        string serializedData = (string) appDataStr;
                        
                        // Larger serialized objects (500 chars or more) are deserialized
                        // by a coroutine based deserializer instead of inline.
                        if ( serializedData.Length < 500 )
                            scoreInfo.pubData = Json.Deserialize( serializedData ) as Dictionary<string, object>;
                        else
                        {
                            // The deserializer runs as a coroutine on the Api object, and this
                            // routine waits for it before reading its Result.
                            EDes des = new EDes( typeof( object ), serializedData, Serializations.SerType.MiniJSON );
                            yield return this.Api.StartCoroutine( des.Deserialize() );
                            scoreInfo.pubData = des.Result as Dictionary<string, object>;
                        }
                        
                        // Data that is not a JSON object, such as an array or a malformed string,
                        // leaves pubData null and fails the whole request, not just this entry.
                        if ( scoreInfo.pubData == null )
                        {
                            SLog.e( "ScoresFetchRequest::HandleRequest - could not deserialize app data string '" + appDataStr + "'." );
                            this.Result = WebApiRequest.RequestResult.InvalidResponse;
                            this.InvokeCallback();
                            yield break;
                        }
                    }
                    
                    // Store the score info and proceed to next object.
                    this.Scores.Add( scoreInfo );
                    // Yields a frame after each stored score, so Scores grows across frames before
                    // the callback fires.
                    yield return true;
                    
                    // Only reached after the entry is stored, so on an early exit objectIndex
                    // names the failing entry.
                    objectIndex++;
                }
            }

            // Done, success!
            this.Result = WebApiRequest.RequestResult.Ok;
            // Reached after every type is processed; a scores object with no keys ends here with
            // Scores as an empty list.
            this.InvokeCallback();
        }
    }
}
