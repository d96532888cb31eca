// Stand-in for Futile, the game's 2D renderer, written from how src/ calls it: nodes keep their
// transform, element, colour and container, and nothing is drawn. LocalToOther computes for real.
using System;
using System.Linq;
using RWCustom;
using UnityEngine;

public class FNode
{
    public object data;
    public FContainer container;
    /// <summary>Position in the container, rotation in degrees clockwise, and scale.</summary>
    public float x, y, rotation, scaleX = 1f, scaleY = 1f;
    public bool isVisible = true;

    public float scale
    {
        get => scaleX;
        set => scaleX = scaleY = value;
    }

    public void SetPosition(Vector2 position)
    {
        x = position.x;
        y = position.y;
    }

    /// <summary>A point given in this node's space, in the space of another node of the same tree.</summary>
    public Vector2 LocalToOther(Vector2 point, FNode other) => other.GlobalToLocal(LocalToGlobal(point));

    private Vector2 LocalToGlobal(Vector2 point)
    {
        for (var node = this; node != null; node = node.container)
        {
            point = Custom.RotateAroundOrigo(new(point.x * node.scaleX, point.y * node.scaleY), node.rotation) + new Vector2(node.x, node.y);
        }
        return point;
    }

    private Vector2 GlobalToLocal(Vector2 point)
    {
        if (container != null)
        {
            point = container.GlobalToLocal(point);
        }
        point = Custom.RotateAroundOrigo(point - new Vector2(x, y), -rotation);
        return new(point.x / scaleX, point.y / scaleY);
    }
}

public class FContainer : FNode
{
    public void AddChild(FNode node) => node.container = this;
}

public class FFacetElementNode : FNode
{
    public string element;

    public void SetElementByName(string elementName) => element = elementName;
}

public class FSprite : FFacetElementNode
{
    public Color color = Color.white;
    public float anchorX = 0.5f, anchorY = 0.5f, height;

    public FSprite(string elementName, bool quadType = true) => element = elementName;
}

public class TriangleMesh : FSprite
{
    public class Triangle
    {
        public int a, b, c;

        public Triangle(int a, int b, int c)
        {
            this.a = a;
            this.b = b;
            this.c = c;
        }
    }

    public Vector2[] vertices;

    public TriangleMesh(string elementName, Triangle[] triangles, bool customColor, bool atlasedImage) : base(elementName)
    {
        vertices = new Vector2[triangles.Max(t => Math.Max(t.a, Math.Max(t.b, t.c))) + 1];
    }

    public void MoveVertice(int index, Vector2 position) => vertices[index] = position;
}
