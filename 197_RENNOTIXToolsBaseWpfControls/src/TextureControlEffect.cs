/*
 * Wraps a compiled pixel shader as a WPF effect that shows a texture through per-channel
 * multipliers, a second sampler and scale and offset values. Each double property is registered
 * with a callback that copies its value into one numbered shader constant register. The two brush
 * properties are bound to sampler registers 0 and 1. Whenever a new PixelShader is assigned,
 * UpdateProperties must run afterwards so the shader receives the current values, including
 * defaults that were never set. The public constructor loads the shader embedded in the assembly,
 * while derived classes can skip that and supply their own.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace RENNOTIX.ToolsBase.WpfControls
{
    /// <summary>
    /// Implements IDisposable with an empty virtual Dispose, so callers can dispose any instance
    /// the same way and subclasses can release their own resources.
    /// </summary>
    public class TextureControlEffect : ShaderEffect, IDisposable
    {
        public TextureControlEffect()
            : this(true)
        {
        }


        /// <summary>
        /// Passing false leaves PixelShader unset, and the derived class must then assign one and
        /// call UpdateProperties itself.
        /// </summary>
        protected TextureControlEffect(bool loadResourceShader)
        {
            if (loadResourceShader)
            {
                LoadShaderFromResources();
            }
        }


        /// <summary>
        /// Property-changed callbacks fire only when a value changes, so default values never reach
        /// a newly assigned shader on their own. This pushes the current value of each listed
        /// property into its sampler or constant register.
        /// </summary>
        protected void UpdateProperties()
        {
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(AlphaInputProperty);

            UpdateShaderValue(ShowOnlyAlphaProperty);
            UpdateShaderValue(RedProperty);
            UpdateShaderValue(GreenProperty);
            UpdateShaderValue(BlueProperty);
            UpdateShaderValue(AlphaProperty);
            UpdateShaderValue(ScaleProperty);
            UpdateShaderValue(OffsetXProperty);
            UpdateShaderValue(OffsetYProperty);
        }


        /// <summary>
        /// Sampler register 0 holds the image the effect is applied to. Nearest-neighbour sampling
        /// keeps texels sharp rather than blended when the texture is magnified.
        /// </summary>
        public static readonly DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(TextureControlEffect), 0, SamplingMode.NearestNeighbor);

        /// <summary>
        /// Second brush, bound to sampler register 1 with the same nearest-neighbour sampling as
        /// Input.
        /// </summary>
        public static readonly DependencyProperty AlphaInputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("AlphaInput", typeof(TextureControlEffect), 1, SamplingMode.NearestNeighbor);


        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public Brush AlphaInput
        {
            get { return (Brush)GetValue(AlphaInputProperty); }
            set { SetValue(AlphaInputProperty, value); }
        }


        /// <summary>
        /// Each constant below goes to the register number passed to PixelShaderConstantCallback,
        /// c1 through c9, and the shader reads it as a float. Register numbers here and in the
        /// shader must stay in step. Channel multipliers and Scale default to 1.0, and the rest to
        /// 0.0.
        /// </summary>
        public static readonly DependencyProperty ShowOnlyAlphaProperty =
            DependencyProperty.Register("ShowOnlyAlpha", typeof(double), typeof(TextureControlEffect), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(1)));

        public static readonly DependencyProperty RedProperty =
            DependencyProperty.Register("Red", typeof(double), typeof(TextureControlEffect), new UIPropertyMetadata(1.0, PixelShaderConstantCallback(2)));

        public static readonly DependencyProperty GreenProperty =
            DependencyProperty.Register("Green", typeof(double), typeof(TextureControlEffect), new UIPropertyMetadata(1.0, PixelShaderConstantCallback(3)));

        public static readonly DependencyProperty BlueProperty =
            DependencyProperty.Register("Blue", typeof(double), typeof(TextureControlEffect), new UIPropertyMetadata(1.0, PixelShaderConstantCallback(4)));

        public static readonly DependencyProperty AlphaProperty =
            DependencyProperty.Register("Alpha", typeof(double), typeof(TextureControlEffect), new UIPropertyMetadata(1.0, PixelShaderConstantCallback(5)));

        public static readonly DependencyProperty RenderGrayInfoProperty =
            DependencyProperty.Register("RenderGrayInfo", typeof(double), typeof(TextureControlEffect), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(6)));

        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register("Scale", typeof(double), typeof(TextureControlEffect), new UIPropertyMetadata(1.0, PixelShaderConstantCallback(7)));

        public static readonly DependencyProperty OffsetXProperty =
            DependencyProperty.Register("OffsetX", typeof(double), typeof(TextureControlEffect), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(8)));

        public static readonly DependencyProperty OffsetYProperty =
            DependencyProperty.Register("OffsetY", typeof(double), typeof(TextureControlEffect), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(9)));




        public double ShowOnlyAlpha
        {
            get { return (double)GetValue(ShowOnlyAlphaProperty); }
            set { SetValue(ShowOnlyAlphaProperty, value); }
        }

        public double Red
        {
            get { return (double)GetValue(RedProperty); }
            set { SetValue(RedProperty, value); }
        }

        public double Green
        {
            get { return (double)GetValue(GreenProperty); }
            set { SetValue(GreenProperty, value); }
        }

        public double Blue
        {
            get { return (double)GetValue(BlueProperty); }
            set { SetValue(BlueProperty, value); }
        }

        public double Alpha
        {
            get { return (double)GetValue(AlphaProperty); }
            set { SetValue(AlphaProperty, value); }
        }

        public double RenderGrayInfo
        {
            get { return (double)GetValue(RenderGrayInfoProperty); }
            set { SetValue(RenderGrayInfoProperty, value); }
        }

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public double OffsetX
        {
            get { return (double)GetValue(OffsetXProperty); }
            set { SetValue(OffsetXProperty, value); }
        }

        public double OffsetY
        {
            get { return (double)GetValue(OffsetYProperty); }
            set { SetValue(OffsetYProperty, value); }
        }


        public virtual void Dispose()
        {
        }


        private void LoadShaderFromResources()
        {
            // The pack URI loads TextureControl.ps stored as a resource in this assembly, so no
            // shader file is needed on disk.
            PixelShader = new PixelShader { UriSource = new Uri("pack://application:,,,/RENNOTIX.ToolsBase.WpfControls;component/Shader/TextureControl.ps") };

            UpdateProperties();
        }
    }
}
