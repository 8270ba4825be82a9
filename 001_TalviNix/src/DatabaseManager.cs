/*
 * Collects three JSON strings (match stats, customization and awards) and, once all three are
 * non-empty, posts them together as one JSON object through a RestDB client. After posting, it
 * empties the buffered strings. The client is built in Start only when url is set, so without a
 * url nothing is ever posted. Awake registers the component as the shared instance and keeps it
 * alive across scene loads.
 */
using UnityEngine;
using TalviNix.Network;
using TalviNix.Utils;

namespace TalviNix
{
	public class DatabaseManager : MonoBehaviour
	{
		/// <summary>
		/// Awake sets this unconditionally, so a later instance replaces an earlier one, and
		/// OnDestroy nulls it.
		/// </summary>
		public static DatabaseManager Instance
		{
			get;
			private set;
		}

		public string url;
		public string key;
		public TextAsset dbCertFile;

		private RestDB _client;
		private string _matchStats;
		private string _surveyResult;
		private string _awardsResult;
		private string _currentCustomization;

		private void Awake() {
			Instance = this;
			DontDestroyOnLoad(gameObject);
			_client = null;
		}

		private void OnDestroy() {
			Instance = null;
		}

		private void Start() {
			if (!string.IsNullOrEmpty(url)) {
				// url and key are each passed through Translator.Unpack with the build description
				// before the client uses them.
				var tUrl = Translator.Unpack(url, PlatformManager.Instance.GetBuildDescription());
				var tKey = Translator.Unpack(key, PlatformManager.Instance.GetBuildDescription());
				_client = new RestDB(tUrl, tKey, dbCertFile.bytes);
			}
		}

		public void Clear() {
			_matchStats = "";
			_surveyResult = "";
			_awardsResult = "";
			_currentCustomization = "";
		}

		public void Send() {
			if (_client != null) {
				// Double quotes in each value are backslash-escaped so the JSON text can sit
				// inside a JSON string value; for example {"a":1} is embedded as {\"a\":1}.
				var message = string.Format("{{\"raw_stats\" : \"{0}\", \"customization\" : \"{1}\", \"awards\" : \"{2}\"}}", _matchStats.Replace("\"", "\\\""), _currentCustomization.Replace("\"", "\\\""), _awardsResult.Replace("\"", "\\\""));

				_client.Post(message);

				// Clearing happens only after a post; if the client is null, the buffered values
				// stay as they are.
				Clear();
			}
		}

		public void AddMatchStats(string stats_json) {
			_matchStats = stats_json;
			_CheckSend();
		}

		public void AddSurveyResult(string survey_result) {
			_surveyResult = survey_result;
		}

		public void AddAwardsResult(string awards_json)
		{
			_awardsResult = awards_json;
			_CheckSend();
		}

		public void AddCustomizationConfig(string cust_json) {
			_currentCustomization = cust_json;
			_CheckSend();
		}

		/// <summary>
		/// All three values must be non-empty, so the Add calls can arrive in any order. The survey
		/// setter never triggers a send.
		/// </summary>
		private void _CheckSend() {
			if (!string.IsNullOrEmpty(_matchStats)) {
				if(!string.IsNullOrEmpty(_currentCustomization)) {
					if (!string.IsNullOrEmpty(_awardsResult))
					{
						Send();
					}
				}
			}
		}
	}
}
