using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace TalviNix
{
    /// <summary>
    /// Parser which replaces alias defined in ControllerGlyphTable with glyph image
    /// </summary>
    public class TextGlyphParser : GlyphParser
    {
#region Serialized members

        /// <summary>
        /// The delimiting character which encloses an alias to be matched with a glyph in the glyph table
        ///    e.g: A$B$C would replace $B$ with the glyph whose alias is B in the table
        /// </summary>
        public char delimiter = '$';

        /// <summary>
        /// Number of character space to be inserted. For text alignment purpose.
        /// </summary>
        public int glyphCharSpace = 7;

        /// <summary>
        /// Glyphs height/font size ratio
        /// </summary>
        public float glyphHeightScale = 1.0f;

        /// <summary>
        /// Glyphs vertical offset. between the top of the text character and the bottom of the glyph
        /// </summary>
        public float glyphOffsetRatio = 0.0f;

#endregion

#region Private members

        private Text _text;
        private Canvas _canvas;
        private List<GameObject> _addedGlyps = new List<GameObject>();
        private ControllerType _inputTypeOverride;

#endregion

#region Private functions

        /// <summary>
        /// Parse runs on every localization event. It also runs once here if the text was already
        /// localized before this component woke.
        /// </summary>
        private void Awake()
        {
            _text = GetComponent<Text>();

            // Bind to the next localization
            _canvas = _text.canvas;
            LocalizedText localizedText = GetComponent<LocalizedText>();
            if (localizedText)
            {
                localizedText.OnLocalizeText += Parse;
                if (localizedText.IsLocalized)
                { 
                    Parse();
                }
            }
        }

        /// <summary>
        /// Re-localizing the text raises OnLocalizeText, and that re-runs Parse on the fresh
        /// string.
        /// </summary>
        public void Refresh()
        {
            var localizedText = GetComponent<LocalizedText>();
            if (localizedText)
            {
                localizedText.Localize();
            }
        }

        public override void SetInputType(ControllerType type)
        {
            _inputTypeOverride = type;
            Refresh();
        }

        /// <summary>
        /// Replaces each delimited alias with glyphCharSpace spaces and places an Image over the
        /// middle of that run. Glyphs from an earlier run are destroyed first, so calling this
        /// again does not stack images.
        /// </summary>
        public void Parse()
        {
            // Check the manager
            if (GlyphTableManager.Instance == null)
            {
                return;
            }

            // Clear previous glyphs
            foreach (GameObject addedGlyph in _addedGlyps)
            {
                Destroy(addedGlyph);
            }
            _addedGlyps.Clear();

            GlyphTable table = autoInputType ? GlyphTableManager.Instance.Table : GlyphTableManager.Instance.GetTable(_inputTypeOverride);
            if (table == null)
            {
                return;
            }

            _canvas = _text.canvas;
            if (_canvas == null)
            {
                return;
            }

            string inputText = _text.text;
            string outputText = "";

            List<int> indicesList = new List<int>();
            List<Glyph> glyphList = new List<Glyph>();

            // First pass to search for Alias
            int i = 0;
            while (i < inputText.Length)
            {
                int aliasLength = 0;
                string alias = "";
                char letter = inputText[i];
                if (letter == delimiter)
                {
                    i++;
                    // An unclosed delimiter takes the rest of the string as the alias. A doubled
                    // delimiter gives an empty alias.
                    while (i < inputText.Length && inputText[i] != delimiter)
                    {
                        aliasLength++;
                        alias = alias + inputText[i];
                        i++;
                    }

                    // store info about the glyph
                    Glyph glyph = table.GetGlyph(alias);

                    // Replace the text with white space if we have a glyph
                    if (glyph != null)
                    {
                        // The image anchors on the middle space. With glyphCharSpace = 7, an alias
                        // that starts at output index 10 anchors at index 13.
                        indicesList.Add(outputText.Length + (glyphCharSpace / 2));
                        for (int g = 0; g < glyphCharSpace; g++)
                        {
                            outputText += " ";
                        }
                    }
                    else
                        indicesList.Add(outputText.Length);

                    glyphList.Add(glyph);
                    i++;
                }
                else
                {
                    i++;
                    outputText = outputText + letter;
                }
            }

            // Create a dummy generator to retreive glyph position
            TextGenerator generator = new TextGenerator(inputText.Length);
            Vector2 extents = gameObject.GetComponent<RectTransform>().rect.size;
            generator.Populate(outputText, _text.GetGenerationSettings(extents));

            // Get Font size
            _text.font.RequestCharactersInTexture("O ");
            CharacterInfo charInfo;
            _text.font.GetCharacterInfo('O', out charInfo);
            _text.font.GetCharacterInfo(' ', out charInfo);
            float size = _text.fontSize;

            // Second pass to replace glyphs with their image
            for (int j = 0; j < indicesList.Count; j++)
            {
                // The generator emits four vertices per character, so character n starts at vertex
                // n*4.
                int start = indicesList[j] * 4;
                if (start < generator.vertexCount)
                {
                    Vector3 centerToRightCorner = (generator.verts[start].position + generator.verts[start + 1].position + generator.verts[start + 2].position + generator.verts[start + 3].position) / 4;

                    // Get line height at line
                    int textLine = outputText.Substring(0, indicesList[j]).Split('\n').Length - 1;
                    float lineHeight = generator.GetLinesArray()[textLine].height;

                    centerToRightCorner.y += lineHeight * glyphOffsetRatio;

                    // Create a new gameobject containing the glyph image
                    if (glyphList[j] != null && glyphList[j].sprite != null)
                    {
                        GameObject go = new GameObject("glyph");
                        go.transform.SetParent(_text.transform, false);
                        // Generator positions are in canvas-scaled pixels. Dividing by scaleFactor
                        // turns them into local units.
                        go.transform.localPosition = centerToRightCorner / _canvas.scaleFactor; // Unapply canvas scale
                        go.transform.localScale = Vector3.one;
                        go.transform.localRotation = Quaternion.identity;
                        _addedGlyps.Add(go); // Store the added glyphs to destroy when parse again

                        Image glyphImage = go.AddComponent<Image>();
                        glyphImage.sprite = glyphList[j].sprite;
                        glyphImage.preserveAspect = true;
                        glyphImage.raycastTarget = false;

                        RectTransform goSize = go.GetComponent<RectTransform>();
                        float glyphSize = size * glyphList[j].heightScale * glyphHeightScale;
                        goSize.sizeDelta = new Vector2(glyphSize, glyphSize);
                    }
                }
                else
                {
                    Debug.LogError("Out of text bound");
                }
            }

            // The text is set last. Setting it earlier would change the input that the generator
            // measured.
            _text.text = outputText;
        }

        #endregion
    }
}
