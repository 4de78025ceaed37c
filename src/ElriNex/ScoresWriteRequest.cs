using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using MiniJSON;

namespace ElriNex
{
    /// <summary>
    /// A request that will write scores to the web scores sever.
    /// </summary>
    public class ScoresWriteRequest : WebScoresRequest
    {
        /// <summary>
        /// Several packages can be merged into one request body; the constructor only ever stores
        /// one.
        /// </summary>
        private List<WebScoreSendPackage> scorePackages;
        private WriteMode writeMode;

        public enum WriteMode
        {
            Add,        // Adds to the current score of the player
            Overwrite,  // Overwrites score
        };

        public ScoresWriteRequest( WebScoreSendPackage package,
                                   WriteMode writeMode,
                                   WebScores.WebScoresCallback callback )
        {
            this.Callback = callback;
            // Scores are grouped per player and then per score type before serialization, so the
            // order of packages matters only for which session id and name a player keeps.
            this.scorePackages = new List<WebScoreSendPackage>() { package };
            this.writeMode = writeMode;
            
            // The request starts from the constructor itself, so Callback and scorePackages must
            // be set before this line or the coroutine reads them unset.
            this.Api.StartCoroutine( MakeRequest() );
        }

        public int WrittenScores
        {
            get;
            private set;
        }

        public int IgnoredScores
        {
            get;
            private set;
        }

        protected override IEnumerator MakeRequest()
        {
            // Clears state from any earlier run so that Result and SentObject describe only this
            // attempt.
            this.ResetRequest();

            // Check webscores configuration
            if ( !this.Api.CheckConfiguration() )
            {
                SLog.e( "ScoresWriteRequest::MakeRequest - invalid configuration, reporting client error." );
                this.Result = WebApiRequest.RequestResult.ClientError;
                this.InvokeCallback(); 
                yield break;
            }
            
            // The action value depends only on writeMode: Add becomes "add", and anything else,
            // including any later enum value, becomes "overwrite".
            string url = this.Api.ServerEndPoint + "?gid=" + this.Api.appId + "&ver=" + this.Api.appVersion +
                         "&action=" + ( this.writeMode == WriteMode.Add ? "add" : "overwrite" );

            // Compile scores data to send.
            List<object> scoresObj = new List<object>();
            // scoresMap and scoresOfTypeMap are lookup indexes only; scoresObj is the list that is
            // serialized, so each new player dictionary must go into both scoresObj and scoresMap.
            var scoresMap = new Dictionary<string, Dictionary<string, object>>();           // Map ( PlayerID -> Score Info Map )
            var scoresOfTypeMap = new Dictionary<string, Dictionary<string, object>>();     // Map ( PlayerID -> Map( Score Type -> Score Of Type Info Map ) )
            foreach ( WebScoreSendPackage package in this.scorePackages )
            {
                // Check if package is valid
                if ( !this.Api.CheckScoreSendPackage( package ) )
                {
                    SLog.e( "ScoresWriteRequest::MakeRequest - invalid score send package, reporting client error." );
                    this.Result = WebApiRequest.RequestResult.ClientError;
                    this.InvokeCallback();
                    // One invalid package fails the whole request, even if earlier packages were
                    // already compiled.
                    yield break;
                }
                
                string sessionID = package.sessionId;
                foreach ( WebScore score in package.scores )
                {
                    string playerID = score.playerId;
                    
                    // Get or create the whole player score array (containing info for all his score types) and add our score object
                    Dictionary<string, object> playerScores = null;
                    if ( scoresMap.ContainsKey( playerID ) )
                        playerScores = scoresMap[ playerID ];
                    else
                    {
                        // The first score seen for a player fixes pid, sid and pname; later scores
                        // for the same player with another session or name are grouped under those
                        // first values.
                        playerScores = new Dictionary<string, object>();
                        playerScores[ "pid" ] = playerID;
                        playerScores[ "sid" ] = sessionID;
                        playerScores[ "pname" ] = score.playerName;
                        
                        scoresObj.Add ( playerScores );
                        scoresMap[ playerID ] = playerScores;
                    }
                    
                    // Get or create score type mapping for this player
                    Dictionary<string, object> playerScoresOfTypeMap = null;
                    if ( scoresOfTypeMap.ContainsKey( playerID ) )
                        playerScoresOfTypeMap = scoresOfTypeMap[ playerID ];
                    else
                    {
                        playerScoresOfTypeMap = new Dictionary<string, object>();
                        scoresOfTypeMap[ playerID ] = playerScoresOfTypeMap;
                    }

                    // Get or create score type info for the score we have
                    Dictionary<string, object> playerScoresOfType = null;
                    // Several scores of the same type for one player are appended to a single
                    // "sct" entry rather than creating duplicate type entries.
                    if ( playerScoresOfTypeMap.ContainsKey( score.scoreType ) )
                        playerScoresOfType = (Dictionary<string, object>) playerScoresOfTypeMap[ score.scoreType ]; 
                    else
                    {
                        playerScoresOfType = new Dictionary<string, object>();
                        playerScoresOfType[ "sct" ] = score.scoreType;
                        playerScoresOfTypeMap[ score.scoreType ] = playerScoresOfType;

                        if ( !playerScores.ContainsKey( "scores" ) )
                            playerScores[ "scores" ] = new List<object>();
                        
                        ( ( List<object> )playerScores[ "scores" ] ).Add ( playerScoresOfType );
                    }
                    
                    Dictionary<string, string> scoreInfo = new Dictionary<string,string>();
                    
                    // Write the score value and convert it to a string
                    scoreInfo[ "s" ] = score.score.ToString( System.Globalization.CultureInfo.InvariantCulture );

                    // Write the app data if we have any.
                    if ( score.pubData != null && score.pubData.Count > 0 )
                        scoreInfo[ "d" ] = Json.Serialize( score.pubData );
                    
                    // Write the verification data, if we have any.
                    if ( score.verifyData != null && score.verifyData.Count > 0 )
                        scoreInfo[ "vd" ] = Json.Serialize( score.verifyData );

                    // Write perform time in UTC time.
                    if ( score.performTime.HasValue )
                        scoreInfo[ "pt" ] = Times.FormatUTCDateTime( score.performTime.Value );

                    // Attach the score data to score info array
                    if ( !playerScoresOfType.ContainsKey( "scores" ) )
                        playerScoresOfType[ "scores" ] = new List<object>();
                        
                    ( ( List<object> )playerScoresOfType[ "scores" ] ).Add ( scoreInfo );

                    // Yields once per score so that a large batch is compiled over several frames
                    // instead of stalling one.
                    yield return true;
                }
            }

            // Serialize final scores object to JSON
            yield return this.Api.StartCoroutine( this.SerializeSentObject( scoresObj ) );
            string scoresJSON = this.SentObject;

            // SentObject is null when serialization failed, which is reported as a client error
            // rather than sent.
            if ( scoresJSON == null )
            {
                SLog.e( "ScoresWriteRequest::MakeRequest - serializing scores failed! Reporting ClientError." );
                this.Result = WebApiRequest.RequestResult.ClientError;
                this.InvokeCallback();
                yield break;
            }

            // Compile the form data to be sent.
            WWWForm form = new WWWForm();
            // Falls back to local device time when the API has no current time; the value is still
            // formatted as UTC.
            DateTime ourTime = this.Api.CurrentTime ?? DateTime.Now;
            form.AddField( "ct", Times.FormatUTCDateTime( ourTime ) );          // Remote time
            form.AddField( "scores", scoresJSON );                        // Serialized scores
            
            // Add OS info if we have any.
            if ( !string.IsNullOrEmpty( this.Api.osInfo ) )
                form.AddField( "os", this.Api.osInfo ); 

            // The server checks this hash of the app key, a colon and the exact JSON string, so
            // scoresJSON must not be changed after this line or the hash will not match.
            string scoresSHA1 = Crypt.sha1( this.Api.appKey + ":" + scoresJSON );    // SHA1 for serialized scores
            form.AddField( "scs", scoresSHA1 );

            // Submit the form to the backend and wait for response.
            this.WWWRequest = new WWW( url, form );
            // HandleRequest runs as its own coroutine, so MakeRequest ends here before any
            // response arrives.
            this.Api.StartCoroutine( this.HandleRequest() );
        }

        private IEnumerator HandleRequest()
        {
            // Basic handling
            yield return base.HandleRequest();

            // Check if the handling was succesful
            if ( this.Result != RequestResult.Undetermined )
            {
                this.InvokeCallback();
                yield break;
            }
            
            // Check the last heard server time.
            DateTime dt = DateTime.Now;
            if ( this.ResponseObject.ContainsKey( "t" ) )
            {
                // A present but unparsable "t" fails the whole request, while a missing "t" is
                // accepted.
                if ( this.ParseServerTime( (string) this.ResponseObject[ "t" ], out dt ) )
                    WebScores.Instance.LastHeardServerTime = dt;
                else
                {
                    this.Result = WebApiRequest.RequestResult.InvalidResponse;
                    this.InvokeCallback();
                    yield break;
                }
            }

            // Check written & ignored score count
            int? written = Collections.GetInt( this.ResponseObject, "hs", true );
            int? ignored = Collections.GetInt( this.ResponseObject, "is", true );
            // Both counts must be present; a response with only one of them is treated as invalid.
            if ( !written.HasValue || !ignored.HasValue )
            {
                this.Result = WebApiRequest.RequestResult.InvalidResponse;
                this.InvokeCallback();
                yield break;
            }

            this.WrittenScores = written.Value;
            this.IgnoredScores = ignored.Value;
            
            // Write last heard server time for these scores
            foreach ( WebScoreSendPackage package in this.scorePackages )
                foreach ( WebScore writtenScore in package.scores )
                    writtenScore.ServerSyncTime = dt;
            
            // Callback
            this.Result = WebApiRequest.RequestResult.Ok;
            this.InvokeCallback();
        }
    }
}
