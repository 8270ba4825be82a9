// Stand-in for the PlayFab SDK's error: a call the local backend refused, and why.
namespace PlayFab
{
    public class PlayFabError
    {
        private readonly string _apiEndpoint;
        private readonly string _errorMessage;

        internal PlayFabError(string apiEndpoint, string errorMessage)
        {
            _apiEndpoint = apiEndpoint;
            _errorMessage = errorMessage;
        }

        public string GenerateErrorReport()
        {
            return _apiEndpoint + ": " + _errorMessage;
        }
    }
}
