using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DalviVio.Core
{
	/// <summary>
	/// Parses and builds plain GET and POST requests.
	/// </summary>
	public class HTTPRequest
	{
		public const string GET = "GET";
		public const string POST = "POST";

		public string Method { get; set; }
		public string Path { get; set; }
		public string Querystring { get; set; }
		public string Body { get; set; } 

		public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();
		
		private bool validMethod = false;
		private bool captureBody = false;

		public HTTPRequest()
		{

		}

		public HTTPRequest(string str)
		{
			if(str == null) {
				return;
			} 

			// Lines are split on the CRLF that HTTP puts at the end of each line.
			foreach(string s in str.Split(new string[] {"\r\n"}, StringSplitOptions.None)) {
				
				// Groups: 1 method, 2 path starting with "/", 4 query after "?". An unmatched
				// group yields "", not null.
				Match myMatch = Regex.Match(s, @"^(GET|POST)\s+(\/[^\s\?]*)(\?([^\s]+))?\s+HTTP/\d\.\d$" );

				if( myMatch.Success ) {
					
					validMethod = true;
					Path = myMatch.Groups[2].ToString();
					Querystring = myMatch.Groups[4].ToString();

					if(myMatch.Groups[1].ToString() == GET) {
						Method = GET;
					} else if(myMatch.Groups[1].ToString() == POST) {
						Method = POST;
					}
				} else if(validMethod) {
					
					myMatch = Regex.Match(s, @"^$" );
					if(myMatch.Success) {
						//if we found an empty line, and we've already found the POST method then body
						//should be the next match
						if(!captureBody && Method == POST) {
							captureBody = true;
							continue;
						} else {
							//otherwise there is no body, so this is a break
							break;
						}
					//if we've not captured body
					} else if(!captureBody) {

						myMatch = Regex.Match(s, @"^([^:]+):\s*(.+)$" );
						if(myMatch.Success) {
							// A repeated header name keeps its last value.
							Headers[myMatch.Groups[1].ToString()] = myMatch.Groups[2].ToString();
						}
					}

					// Body lines are joined without line breaks, and empty lines inside the body
					// are dropped.
					if(captureBody && s != "") {
						Body += s;
					}
				}
			}
		}

		internal void AddHeader(string key, string value)
		{
			Headers.Add(key, value);
		}

		public override string ToString()
		{
			string str = "";

			string path = Path;
			if(!string.IsNullOrEmpty(Querystring)) {
				path = path + "?" + Querystring;
			}
			str = str + Method + " " + path + " HTTP/1.1\r\n";
			
			foreach(KeyValuePair<string, string> kvp in Headers) {
				str = str + kvp.Key + ": " + kvp.Value + "\r\n";
			}
			
			// Content-Length is written only for a POST with a body, after all other headers.
			if(Body != null && Method == POST) {
				str = str + "Content-Length: " + Body.Length + "\r\n";
			}
				
			str = str + "\r\n";

			if(Body != null && Method == POST) {
				str = str + Body;
				str = str + "\r\n\r\n";
			}
			return str;
		}

		private void displayRequest() {
			foreach(KeyValuePair<string, string> kvp in Headers)
			{
			}
		}
	}
}
