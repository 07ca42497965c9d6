/*
 * Builds an ordered list of ChoiceUrlsBO, one per pChoices entry, each read from the res
 * sub-dictionary keyed by that entry's ToString text.
 */
using System.Collections;
using System;
using System.Collections.Generic;

public class ChoiceUrl
{
	
	private List<ChoiceUrlsBO> choicesBo = new List<ChoiceUrlsBO>();
	
	
	public ChoiceUrl (IDictionary res,List<object> pChoices)
	{
		
		foreach(object choiceKey in pChoices)
		{
			String key= choiceKey.ToString();
			IDictionary v = (IDictionary)res[key];
			
			ChoiceUrlsBO choice = new ChoiceUrlsBO(v);
			choicesBo.Add(choice);
			
			
		}
		
		
	}
	
	
	public List<ChoiceUrlsBO> ChoicesUrls {
		get {
			return choicesBo;
		}
		set {
			choicesBo = value;
		}
	}
}
