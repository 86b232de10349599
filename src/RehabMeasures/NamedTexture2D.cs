// A texture with the name a stage refers to it by (the drawing task's example pictures).
using System;
using UnityEngine;

[Serializable]
public class NamedTexture2D
{
    public string Name;
    public Texture2D Texture;
}
