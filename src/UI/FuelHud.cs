/*
 * Draws a fuel gauge with IMGUI for the local player while the ship they control is flying. Update
 * refreshes the state every 0.25 s by totalling the fuel in the ship's inventory and the player's,
 * then storing the count and a warning colour. OnGUI reads those fields on each GUI pass and draws
 * a background, a coloured fill scaled against 20 units, and a one-pixel border.
 */
using FlyingShips.Components;
using FlyingShips.Flight;
using UnityEngine;

namespace FlyingShips.UI
{
    public class FuelHud : MonoBehaviour
    {
        private const float UpdateInterval = 0.25f;
        /// <summary>
        /// The count that fills the bar completely; larger totals are clamped to a full bar.
        /// </summary>
        private const int MaxFuel = 20;

        private float _timer;
        private GUIStyle _style;
        private Color _color = Color.white;

        private int _fuelCount;
        private bool _visible;

        // Cached textures — created once, reused every frame
        private Texture2D _bgTexture;
        private Texture2D _fillTexture;

        private void Update()
        {
            _timer += Time.deltaTime;
            if (_timer < UpdateInterval) return;
            _timer = 0f;

            RefreshState();
        }

        private void RefreshState()
        {
            Player player = Player.m_localPlayer;
            // Any missing link (no player, no controlled ship, no FlightController, or not flying)
            // hides the bar, while _fuelCount keeps its last value.
            if (player == null) { _visible = false; return; }

            Ship ship = player.GetControlledShip();
            if (ship == null) { _visible = false; return; }

            FlightController controller = ship.GetComponent<FlightController>();
            if (controller == null || !controller.IsFlying) { _visible = false; return; }

            // Fuel in the ship's store and in the player's inventory count together, so 3 aboard
            // plus 4 carried gives 7 and the near-white colour.
            int shipFuel = FlightFuel.CountFuel(FlightFuel.GetShipInventory(ship));
            int playerFuel = FlightFuel.CountFuel(player.GetInventory());
            _fuelCount = shipFuel + playerFuel;
            _visible = true;

            // Kolor w zależności od poziomu
            if (_fuelCount <= 1)
                _color = new Color(1f, 0.2f, 0.2f);   // czerwony — krytycznie
            else if (_fuelCount <= 3)
                _color = new Color(1f, 0.55f, 0.1f);  // pomarańczowy — mało
            else if (_fuelCount <= 6)
                _color = new Color(1f, 0.9f, 0.2f);   // żółty — ostrzeżenie
            else
                _color = new Color(0.9f, 0.95f, 1f);  // biały/niebieski — OK

            // Pulsuj gdy czerwony
            if (_fuelCount <= 1)
            {
                // PingPong(t*2, 0.4) swings between 0 and 0.4, so the multiplier runs from 0.6 to
                // 1.0; it is sampled only at each 0.25 s refresh.
                float pulse = 0.6f + Mathf.PingPong(Time.time * 2f, 0.4f);
                _color *= pulse;
            }
        }

        private Texture2D MakeTexture(Color color)
        {
            Texture2D t = new Texture2D(1, 1);
            t.SetPixel(0, 0, color);
            t.Apply();
            return t;
        }

        private void EnsureTextures()
        {
            if (_bgTexture == null)
                _bgTexture = MakeTexture(new Color(0f, 0f, 0f, 0.6f));
            if (_fillTexture == null)
                _fillTexture = MakeTexture(Color.white);
        }

        // The textures belong to this HUD alone, so they go with it.
        private void OnDestroy()
        {
            if (_bgTexture != null) Destroy(_bgTexture);
            if (_fillTexture != null) Destroy(_fillTexture);
        }

        private void OnGUI()
        {
            if (!_visible) return;
            EnsureTextures();

            if (_style == null)
            {
                // The style is built inside OnGUI because GUI.skin can only be used during a GUI
                // call.
                _style = new GUIStyle(GUI.skin.label)
                {
                    fontSize = 16,
                    fontStyle = FontStyle.Bold,
                    alignment = TextAnchor.MiddleLeft
                };
            }

            _style.normal.textColor = _color;

            float x = 65f;
            float y = 160f;
            float barWidth = 200f;
            float barHeight = 18f;

            // Tło paska
            GUI.DrawTexture(new Rect(x, y, barWidth, barHeight), _bgTexture);

            // Wypełnienie
            Color previousColor = GUI.color;
            // GUI.color tints the white fill texture with _color and is restored afterwards, so
            // the border drawn next stays untinted.
            GUI.color = _color;
            // With 5 fuel the ratio is 5/20 = 0.25, giving a 50 px fill; with 25 fuel it clamps to
            // 1 and fills all 200 px.
            float fillRatio = Mathf.Clamp01((float)_fuelCount / MaxFuel);
            float fillWidth = barWidth * fillRatio;
            GUI.DrawTexture(new Rect(x, y, fillWidth, barHeight), _fillTexture);
            GUI.color = previousColor;

            // Ramka
            GUI.DrawTexture(new Rect(x, y, barWidth, 1f), _fillTexture);
            // The bottom and right edges start one pixel inside, at y + barHeight - 1 and x +
            // barWidth - 1, so the 1 px frame stays within the 200x18 bar.
            GUI.DrawTexture(new Rect(x, y + barHeight - 1, barWidth, 1f), _fillTexture);
            GUI.DrawTexture(new Rect(x, y, 1f, barHeight), _fillTexture);
            GUI.DrawTexture(new Rect(x + barWidth - 1, y, 1f, barHeight), _fillTexture);
        }
    }
}
