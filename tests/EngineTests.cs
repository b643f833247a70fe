using System;
using System.Reflection;
using System.Threading;
using GSystem;
using SkiaSharp;
using Xunit;

namespace Tests
{
    // The engine's objects, called directly where no screen of the game reaches what is tried.
    public class EngineTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // The engine's sprite, text and group, which are internal to it, made and called by name.
        static GameObject Make(string type) => (GameObject)Activator.CreateInstance(typeof(GameEngine).Assembly.GetType("GSystem." + type), Any, null, new object[] { -1 }, null);

        static object Call(object on, string method, params object[] args) => on.GetType().InvokeMember(method, Any | BindingFlags.InvokeMethod, null, on, args);

        static GTouchEvents Touch(long id, int x, int y, GTouchAction action) => new GTouchEvents { new GTouchEvent(id, new GPointF(x, y), action) };

        // What a paint draws on a white 200x200 canvas.
        static SKBitmap Shot(Action<GDC> paint)
        {
            SKBitmap bitmap = new SKBitmap(200, 200);
            using SKCanvas canvas = new SKCanvas(bitmap);
            canvas.Clear(SKColors.White);
            paint(new GDC(canvas, null));
            return bitmap;
        }

        // A 40x40 blue sprite centred on the point.
        static GameObject Sprite(int x, int y)
        {
            SKBitmap blue = new SKBitmap(40, 40);
            blue.Erase(SKColors.Blue);
            GameObject sprite = Make("GameSprite");
            Call(sprite, "SetImage", new GImage(blue), 40, 40, false);
            Call(sprite, "SetPath", x, y, 0);
            return sprite;
        }

        class Piece : GameObject
        {
            public GRect Rect = new GRect(0, 0, 40, 40);
            public Piece() : base(1, GameObjectType.Sprite) { m_objFlags = 1 | 2 | 8; }   // selectable, moveable, drag copy
            public override GRect GetRect() => Rect;
            public override void SetRect(GRect rect) => Rect = new GRect(rect);
        }

        // A drag-copied piece lands where the finger lifts, and a new touch drags it on from there.
        [Fact]
        public void ADroppedPieceDragsAgain()
        {
            GCustomControl ctl = new GCustomControl(1, new Xamarin.Forms.Grid(), new SkiaSharp.Views.Forms.SKCanvasView(), new GRect(), null);
            GameEngine engine = new GameEngine();
            Piece piece = new Piece();
            engine.AddObject(piece);
            for (int id = 1; id <= 2; id++)
            {
                engine.OnTouchEventBegin(ctl, 1, Touch(id, 100 * id - 80, 20, GTouchAction.Down));
                engine.OnTouchEventMove(ctl, 1, Touch(id, 100 * id + 20, 20, GTouchAction.Move));
                engine.OnTouchEventEnd(ctl, 1, Touch(id, 100 * id + 20, 20, GTouchAction.Up));
                Assert.Equal(100 * id, piece.Rect.m_x);
            }
            ctl.Dispose();
        }

        // A selected text that shows its selection is outlined in red where it was drawn, and a
        // text that slides in is drawn at its start while its delay runs.
        [Fact]
        public void TheSelectedTextIsOutlinedWhereItIsDrawn()
        {
            GameObject text = Make("GameText");
            Call(text, "SetFont", "Arial", 20, GFontStyle.Regular, false);
            Call(text, "SetText", "Hello");
            Call(text, "SetPosition", 100, 150);
            GSystem.GSystem.GetTime();
            Thread.Sleep(1000);
            Call(text, "SetAnimation", 90, 120, 0.9f, 1.0f);
            GameEngine engine = new GameEngine();
            engine.AddObject(text);
            Shot(dc => engine.Paint(dc, new GRectF(0, 0, 200, 200))).Dispose();
            GRect r = text.GetRect();
            Assert.Equal(new[] { 90, 120 }, new[] { r.m_x, r.m_y });
            text.m_objFlags = 1 | 4;   // selectable, shows its selection
            engine.OnTouchEventBegin(null, 1, Touch(1, r.m_x + 5, r.m_y + 5, GTouchAction.Down));
            using SKBitmap shot = Shot(dc => engine.Paint(dc, new GRectF(0, 0, 200, 200)));
            Assert.Equal(SKColors.Red, shot.GetPixel(r.m_x, r.m_y + r.m_height / 2));
        }

        // A constrained sprite below its constraint's bottom is drawn above it, a frame without
        // crop data is drawn whole, and a group draws its members where it is asked to.
        [Fact]
        public void ASpriteKeepsToItsConstraintItsCropAndItsGroupsRect()
        {
            GameObject sprite = Sprite(50, 160);
            sprite.m_objFlags = 16;
            sprite.GetType().GetField("m_constrain").SetValue(sprite, new GRect(300, 100, 200, 50));
            object images = sprite.GetType().GetField("m_pImages", Any).GetValue(sprite);
            images.GetType().GetField("m_pCropData").SetValue(images, Array.CreateInstance(typeof(GameEngine).Assembly.GetType("GSystem.CropData"), 1));
            using SKBitmap shot = Shot(dc => sprite.Paint(dc, new GRectF(0, 0, 200, 200), null));
            Assert.Equal(SKColors.Blue, shot.GetPixel(50, 130));

            GameObject group = Make("GameObjectGroup");
            Call(group, "AddObject", Sprite(20, 20));
            using SKBitmap moved = Shot(dc => group.Paint(dc, new GRectF(0, 0, 200, 200), null, new GRectF(150, 150, 40, 40)));
            Assert.Equal(SKColors.Blue, moved.GetPixel(170, 170));
        }
    }
}
