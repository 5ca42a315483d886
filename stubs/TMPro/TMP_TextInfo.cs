// Stand-in for TMPro (TextMesh Pro package): the text info, one visible quad of four vertices per non-space character.
using UnityEngine;

namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public int materialReferenceIndex;
        public int vertexIndex;
    }

    public struct TMP_LinkInfo
    {
        private string m_Id;

        public string GetLinkID()
        {
            return m_Id;
        }
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public Vector3[] vertices;
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        internal readonly string text;

        public int characterCount;
        public int materialCount = 1;
        public TMP_CharacterInfo[] characterInfo;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_MeshInfo[] meshInfo;

        internal TMP_TextInfo(string text)
        {
            this.text = text;
            // Rich-text tags count as characters in this stub; TextMesh Pro leaves them out of
            // characterCount.
            characterCount = text.Length;
            characterInfo = new TMP_CharacterInfo[characterCount];
            for (int i = 0; i < characterCount; i++)
            {
                characterInfo[i] = new TMP_CharacterInfo { character = text[i], isVisible = !char.IsWhiteSpace(text[i]), vertexIndex = i * 4 };
            }
            meshInfo = new[] { new TMP_MeshInfo { mesh = new Mesh(), vertices = new Vector3[characterCount * 4], colors32 = new Color32[characterCount * 4] } };
        }

        public TMP_MeshInfo[] CopyMeshInfoVertexData()
        {
            var copy = new TMP_MeshInfo[meshInfo.Length];
            for (int i = 0; i < meshInfo.Length; i++)
            {
                copy[i] = new TMP_MeshInfo { vertices = (Vector3[])meshInfo[i].vertices.Clone(), colors32 = (Color32[])meshInfo[i].colors32.Clone() };
            }
            return copy;
        }
    }
}
