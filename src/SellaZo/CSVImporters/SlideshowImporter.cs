using EvdaFen.Data;
using System.Collections.Generic;
using System.Linq;
using SellaZo.Models.DB;
using UnityEngine;

namespace SellaZo.CSVImporters
{
	/// <summary>
	/// Imports the dialogs. Rows with the same tag form one slideshow, numbered from 1 in the
	/// order the tags first appear; ImportedSlideshow maps each tag to its id. Each row is one
	/// step (its Order) of up to three speaker lines:
	/// - with a prompt: a PROMPT slide without a speaker, then each line as a CHOICE of the
	///   player whose NextSubOrder picks the RESULT of the same sub order in the next step;
	/// - else several lines are the RESULT slides, sub orders 1 to 3;
	/// - else the one line is a NORMAL slide.
	/// Speakers are character names; "You" is the player, on the right. Faces and bodies are animation names or
	/// asset ids, backgrounds ids or display names; unknown names give 0 and are logged.
	/// </summary>
	public class SlideshowImporter : CsvImporter
	{
		private const string User = "You";

		private IDictionary<string, int> ImportedCharacters;
		private IDictionary<string, int> ImportedAnimationIds;
		private List<SlideBG> SlideBGList;

		public IDictionary<string, int> ImportedSlideshow = new Dictionary<string, int>();

		private int slideId;

		public SlideshowImporter(string csvFilename, IDictionary<string, int> importedCharacters, IDictionary<string, int> importedAnimationIds, List<SlideBG> slideBGList) : base(csvFilename)
		{
			ImportedCharacters = importedCharacters;
			ImportedAnimationIds = importedAnimationIds;
			SlideBGList = slideBGList;
		}

		public override void Import()
		{
			var records = csvContext.Read<SlideshowRecord>(CsvFilePath, csvFileDescription);

			foreach (var record in records)
			{
				if (record.Import == null || record.Import.ToUpper() != "Y")
					continue;

				string tag = record.SlideshowTag.Trim();
				if (!ImportedSlideshow.ContainsKey(tag))
				{
					var slideshow = new Slideshow
					{
						SlideshowId = ImportedSlideshow.Count + 1,
						Code = tag
					};
					slideshow.Create();
					ImportedSlideshow.Add(tag, slideshow.SlideshowId);
				}
				int slideshowId = ImportedSlideshow[tag];
				int order = ParseInt(record.Order);

				var speakers = new[] { record.Speaker1, record.Speaker2, record.Speaker3 };
				var contents = new[] { record.Content1, record.Content2, record.Content3 };
				var faces = new[] { record.Face1, record.Face2, record.Face3 };
				var bodies = new[] { record.Body1, record.Body2, record.Body3 };
				var bgs = new[] { record.BG1, record.BG2, record.BG3 };
				int lineCount = contents.Count(x => !string.IsNullOrEmpty(x));

				if (!string.IsNullOrEmpty(record.PromptContent))
				{
					CreateSlide(slideshowId, order, 0, "prompt", null, record.PromptContent, record.PromptFace, record.PromptBody, bgs[0], 0);
					for (int i = 0; i < 3; i++)
					{
						if (!string.IsNullOrEmpty(contents[i]))
							CreateSlide(slideshowId, order, i + 1, "choice", User, contents[i], faces[i], bodies[i], bgs[i], i + 1);
					}
				}
				else if (lineCount > 1)
				{
					for (int i = 0; i < 3; i++)
					{
						if (!string.IsNullOrEmpty(contents[i]))
							CreateSlide(slideshowId, order, i + 1, "result", speakers[i], contents[i], faces[i], bodies[i], bgs[i], 0);
					}
				}
				else
				{
					CreateSlide(slideshowId, order, 0, "normal", speakers[0], contents[0], faces[0], bodies[0], bgs[0], 0);
				}
			}
		}

		private void CreateSlide(int slideshowId, int order, int subOrder, string type, string speaker, string content, string face, string body, string bg, int nextSubOrder)
		{
			var slide = new Slide
			{
				SlideId = ++slideId,
				SlideshowId = slideshowId,
				Order = order,
				SubOrder = subOrder,
				SlideTypeString = type,
				Target = speaker == User ? Slide.TargetUser : Slide.TargetCharacter,
				Position = speaker == User ? Slide.PositionRight : Slide.PositionLeft,
				Content = content,
				FaceAnimationAssetId = AnimationId(face),
				BodyAnimationAssetId = AnimationId(body),
				SlideBGId = SlideBGId(bg),
				NextSubOrder = nextSubOrder
			};

			if (!string.IsNullOrEmpty(speaker) && !slide.IsUser)
			{
				int characterId;
				if (ImportedCharacters.TryGetValue(speaker.Trim(), out characterId))
					slide.TargetCharacterId = characterId;
				else
					Debug.LogWarning(string.Format("Slideshow {0} order {1}: speaker {2} not found", slideshowId, order, speaker));
			}

			slide.Create();
		}

		private int AnimationId(string name)
		{
			if (string.IsNullOrEmpty(name))
				return 0;
			int id;
			if (ImportedAnimationIds.TryGetValue(name.Trim(), out id) || int.TryParse(name, out id))
				return id;
			Debug.LogWarning("Slideshow animation not found: " + name);
			return 0;
		}

		private int SlideBGId(string bg)
		{
			if (string.IsNullOrEmpty(bg))
				return 0;
			var slideBG = SlideBGList.FirstOrDefault(x => x.DisplayName == bg.Trim() || x.SlideBGId.ToString() == bg.Trim());
			if (slideBG == null)
			{
				Debug.LogWarning("Slideshow background not found: " + bg);
				return 0;
			}
			return slideBG.SlideBGId;
		}
	}
}
