/*
 * Scans the first I2 Localization source for broken markup. After a three-second wait it walks
 * every term in every language, cuts each translation into pieces at "(n)" markers, and pulls the
 * "[...]" and "<...>" tokens out of each piece. It then checks that those tokens pair up, and that
 * angle-bracket tokens appear in validTokensList. Problems are stored as text in reportList,
 * tagged with the current term and language fields, and logged together when the scan ends.
 * GetTokensInLine fills allTokensList and CheckTokensGot empties it, so the two must run in that
 * order for each piece.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using System.Collections;

public class I2LChecker : MonoBehaviour {

	/// <summary>
	/// Accepted tags in opening form, e.g. "&lt;b&gt;" or "&lt;color&gt;". Closing tags are looked
	/// up by their opening form, and any "=value" part has already been dropped by the tokenizer.
	/// </summary>
	public List<string> validTokensList;

	/// <summary>
	/// Tokens of the piece being checked, in order. GetTokensInLine fills it and CheckTokensGot
	/// clears it on every path.
	/// </summary>
	List<string> allTokensList = new List<string>();
	List<string> reportList = new List<string>();
	string newToken = string.Empty;
	string currentKeyChecking = "TEST_KEY";
	string currentLanguageChecking = "TestLenguage";
	bool generatingNewToken;
	bool addValuesToNewToken;
	/// <summary>
	/// Set between '{' and '}' so that brackets inside braces make no token. Because it is a field,
	/// an unclosed brace carries into the next piece and the next term.
	/// </summary>
	bool ignoreGenerateNewToken;
	bool[] usedIndex;
	
	
	void Awake(){
		
		StartCoroutine(CheckAllKeys());
		
	}
	
	public IEnumerator CheckAllKeys() {
		Debug.Log("Starting check in 3 seconds...");
		yield return new WaitForSeconds(3);
		Debug.Log("Start");
		LocalizationManager.UpdateSources();
		InitAllVariables();
		List<string> languagesList = LocalizationManager.GetAllLanguages(true);
		List<int> languagesIndex = new List<int>();
		for(int i = 0; i < languagesList.Count; i++){
			// Column of each language in a term's Languages array; a negative index is skipped
			// below.
			languagesIndex.Add(LocalizationManager.Sources[0].GetLanguageIndex(languagesList[i], true,true));
		}
	 	for(int i = 0; i < LocalizationManager.Sources[0].mTerms.Count; i++){
			currentKeyChecking = LocalizationManager.Sources[0].mTerms[i].Term;
			for(int j = 0; j < languagesIndex.Count; j++){
				currentLanguageChecking = LocalizationManager.GetAllLanguages(true)[j];
				string[] termLanguages = LocalizationManager.Sources[0].mTerms[i].Languages;
				// Skips a language that has no column or no text for this term, so only real
				// translations reach the splitter.
				if(languagesIndex[j] < 0 || languagesIndex[j] >= termLanguages.Length || termLanguages[languagesIndex[j]] == null){
					continue;
				}
				List<string> splitStrings = SplitLabelsForDialogs(termLanguages[languagesIndex[j]]);
				for(int k = 0; k < splitStrings.Count; k++){
					CheckLine(splitStrings[k]);
				}
				// Yields once per term and language, so a large source is spread over many frames.
				yield return new WaitForEndOfFrame();
			}

		}
		DebugTokens();
	}
	
	/// <summary>
	/// Cuts a translation at each "(n)" marker and drops the marker. The "(" and "n" wait in
	/// pendingMarker until the ")" confirms them. Trace for "Hi(n)there": "Hi" builds up, "(" and
	/// "n" go to pendingMarker, the ")" stores "Hi" and resets, and "there" is stored after the
	/// loop. The last piece is always added, so text without markers returns one piece and an empty
	/// string returns one empty piece.
	/// </summary>
	List<string> SplitLabelsForDialogs(string dialog){
		bool previousCharacterWasOpenPar = false;
		bool isCharacterN = false;
		List<string> toret = new List<string>();
		string currentPiece = string.Empty;
		string pendingMarker = string.Empty;
		for(int i = 0; i < dialog.Length; i++){
			switch(dialog[i]){
				case '(':{
					if(!previousCharacterWasOpenPar){
						previousCharacterWasOpenPar = true;
						pendingMarker += '(';
					}
					else{
						currentPiece += dialog[i];
						pendingMarker = string.Empty;
						previousCharacterWasOpenPar = false;
						isCharacterN = false;
					}
					break;
				}
				case 'n':{
					if(previousCharacterWasOpenPar && !isCharacterN){
						isCharacterN = true;
						pendingMarker += 'n';
					}
					else{
						currentPiece += pendingMarker + dialog[i];
						pendingMarker = string.Empty;
						previousCharacterWasOpenPar = false;
						isCharacterN = false;
					}
					break;
				}
				case ')':{
					if(previousCharacterWasOpenPar && isCharacterN){
						toret.Add (currentPiece);
						currentPiece = string.Empty;
						pendingMarker = string.Empty;
						previousCharacterWasOpenPar = false;
						isCharacterN = false;
					}
					else{
						currentPiece += pendingMarker + dialog[i];
						pendingMarker = string.Empty;
						previousCharacterWasOpenPar = false;
						isCharacterN = false;
					}
					break;
				}
				default:{
					currentPiece += dialog[i];
					previousCharacterWasOpenPar = false;
					isCharacterN = false;
					break;
				}
			}
		}
		toret.Add (currentPiece);
		return toret;
	}
	
	void CheckLine(string lineToCheck){
		GetTokensInLine(lineToCheck);
		CheckTokensGot();
	}
	
	/// <summary>
	/// Builds a token from '[' to ']' or from '&lt;' to '&gt;', adding characters only while
	/// addValuesToNewToken is set. An '=' clears that flag, so "&lt;color=red&gt;" is recorded as
	/// "&lt;color&gt;" and can pair with "&lt;/color&gt;". Only '&gt;' tokens go through
	/// CheckExistingToken; '[' tokens are checked for pairing alone.
	/// </summary>
	void GetTokensInLine(string lineToCheck){
		char c;
		for(int i = 0; i < lineToCheck.Length; i++){
			c = lineToCheck[i];
			switch(c){
									//TOKEN CHECKING
				case '[':{//has makrtup initial char
					if(!ignoreGenerateNewToken){
						// An opening character restarts newToken, which discards any token still
						// unclosed.
						newToken = "[";
						generatingNewToken = true;
						addValuesToNewToken = true;
					}
					break;
				}
				case ']':{//has makrtup end char
					if(!ignoreGenerateNewToken){
						newToken += "]";
						generatingNewToken = false;
						addValuesToNewToken = true;
						AddNewTokenToList(newToken);
					}
					break;
				}
				case '{':{
					ignoreGenerateNewToken = true;
					break;
				}
				case '}':{
					ignoreGenerateNewToken = false;
					break;
				}
				case '<':{
					if(!ignoreGenerateNewToken){
						newToken = "<";
						generatingNewToken = true;
						addValuesToNewToken = true;
					}
					break;
				}
				case '>':{
					if(!ignoreGenerateNewToken){
						newToken += ">";
						generatingNewToken = false;
						addValuesToNewToken = true;
						CheckExistingToken(newToken);
						AddNewTokenToList(newToken);
					}
					break;
				}
				case '=':{
					if(generatingNewToken){
						addValuesToNewToken = false;
					}
					break;
				}
				case '|'://has color
				default:{
					if(generatingNewToken && addValuesToNewToken){
						newToken += c;
					}
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// A closing tag is checked in its opening form: "&lt;/b&gt;" becomes "&lt;" + "b&gt;" =
	/// "&lt;b&gt;". Each unknown tag adds the same warning, once per occurrence.
	/// </summary>
	void CheckExistingToken(string token){
		if(token[0] == '<'){
			if (token[1] == '/'){
				string newToken = "<" + token.Substring(2, token.Length - 2);
				if(!validTokensList.Contains(newToken)){
					reportList.Add ("WARNING - " + currentKeyChecking + ", " + currentLanguageChecking + ": Tokens not in valid tokens list");
				}
			}
			else {
				if(!validTokensList.Contains(token)){
					reportList.Add ("WARNING - " + currentKeyChecking + ", " + currentLanguageChecking + ": Tokens not in valid tokens list");
				}
			}
		}
		else if(!validTokensList.Contains(token)){
			reportList.Add ("WARNING - " + currentKeyChecking + ", " + currentLanguageChecking + ": Tokens not in valid tokens list");
		}
	}
	
	/// <summary>
	/// An odd count is reported at once. Otherwise a stack matches the tokens: a token that closes
	/// the top entry pops it, any other token is pushed, and a closing token with an empty stack
	/// stops the loop as an error. Example: "&lt;b&gt;", "&lt;i&gt;", "&lt;/i&gt;", "&lt;/b&gt;"
	/// push two and pop two, so nothing is reported.
	/// </summary>
	void CheckTokensGot(){
		bool even = ((allTokensList.Count % 2) == 0);
		bool thereIsACloseBeforeOpen = false;
		if(allTokensList.Count == 0){
			allTokensList.Clear();
			return;
		}
		if(!even){
			reportList.Add ("ERROR - " + currentKeyChecking + ", " + currentLanguageChecking + ": Tokens not closed correctly (Odd list)");
			allTokensList.Clear();
			return;
		}
		Stack<string> unmatchedTokens = new Stack<string>();
		for(int i = 0; i < allTokensList.Count; i++){
			if (unmatchedTokens.Count == 0){
				if(AreOpenToken(allTokensList[i])){
					unmatchedTokens.Push(allTokensList[i]);
				}
				else{
					thereIsACloseBeforeOpen = true;
					break;
				}
			}
			else {
				if(!AreTokensPared(unmatchedTokens.Peek(), allTokensList[i])){
					unmatchedTokens.Push(allTokensList[i]);
				}
				else{
					unmatchedTokens.Pop();
				}
			}
		}
		if(unmatchedTokens.Count > 0 || thereIsACloseBeforeOpen){
			reportList.Add ("ERROR - " + currentKeyChecking + ", " + currentLanguageChecking + ": Tokens not closed correctly");
		}
		allTokensList.Clear();
	}
	
	/// <summary>
	/// Every '[' token counts as opening. A '&lt;' token is opening unless its second character is
	/// '/'.
	/// </summary>
	bool AreOpenToken(string token){
		if(token[0] == '[') {
			return true;
		}
		if(token[0] == '<') {
			if(token[1] != '/')
				return true;
			return false;
		}
		return false;
	}
	
	/// <summary>
	/// A bracket token pairs only with an identical token, so "[b]" is closed by a second "[b]".
	/// For an angle token, the expected closer is built as "&lt;/" + "b&gt;" = "&lt;/b&gt;".
	/// </summary>
	bool AreTokensPared(string token1, string token2){
		if(token1[0] == '['){
			return (token1 == token2);
		}
		else if(token1[0] == '<'){
			string token1WithoutSlash = "</" + token1.Substring(1,(token1.Length - 1));
			return (token2 == token1WithoutSlash);
		}
		return false;
	}
	
	void DebugTokens(){
		string finalDebug = "Report:";
		Debug.Log (finalDebug);
		foreach(string finalToken in reportList){
			Debug.Log (finalToken);
		}
	}

	void AddNewTokenToList(string token){
		allTokensList.Add(token);
	}
	
	/// <summary>
	/// Empties both lists so that a repeated CheckAllKeys starts fresh. newToken and the tokenizer
	/// flags are left unchanged.
	/// </summary>
	void InitAllVariables(){
		if(reportList == null){
			reportList = new List<string>();
		}
		else {
			reportList.Clear();
		}
		if(allTokensList == null){
			allTokensList = new List<string>();
		}
		else {
			allTokensList.Clear();
		}
	}
}
