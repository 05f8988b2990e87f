using SellaNex.Assets.Attributes;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

namespace SellaNex.Assets.Medias.AssetViews
{
    /// <summary>
    /// Registered as an asset view for document contracts with priority 1, and shown in the
    /// composer under the name "Book". Every property below follows one pattern: compare with the
    /// old value, store, notify bindings by name, then raise a typed event that carries both the
    /// old and the new value.
    /// </summary>
    [IFWAssetViewDefinition(Name = "Book Document", ContractType = typeof(IIFWDocumentContract), Priority = 1)]
    [IFWComposer(DisplayedName = "Book", IsBrowsable = true)]
    public class IFWBookDocumentViewVM : IFWAbstractDocumentViewVM
    {



        /// <summary>
        /// Si vrai, la couverture 3D du livre sera remplacée par une couverture 2D plate
        /// permet de montrer la couverture en plat sur le côté,
        /// c'est-à-dire donner l'illusion d'avoir un livre ouvert dont les pages ne sont pas réhaussées (dégradé)
        /// </summary>
        protected bool m_refBookCoverFlat;

        /// <summary>
        /// Booléen permettant d'activer ou non le mode plat de la BookCover
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Flat", IsBrowsable = true,
            Category = "Appearance", SubCategory = "Cover style")]
        public bool BookCoverFlat
        {
            get
            {
                return m_refBookCoverFlat;
            }

            set
            {
                // The old value is captured before the write so the event can report it. Assigning
                // an equal value does nothing, so listeners only ever see real changes.
                bool refOldValue = m_refBookCoverFlat;
                if (m_refBookCoverFlat != value)
                {
                    m_refBookCoverFlat = value;
                    // The string must match the property name exactly, or bindings will not
                    // refresh.
                    NotifyPropertyChanged("BookCoverFlat");
                    RaiseBookCoverFlatChanged(refOldValue, m_refBookCoverFlat);
                }
            }
        }




        /// <summary>
        /// Evénement déclenché lorsque la propriété BookCoverFlat change sa valeur.
        /// Cet événement ne se déclenche pas obligatoirement dans un thread ART.
        /// </summary>
        private IFWPropertyChangedEventHandler<bool> BookCoverFlatChangedEvent;

        /// <summary>
        /// Evénement déclenché lorsque la propriété BookCoverFlat change sa valeur.
        /// Cet événement ne se déclenche pas obligatoirement dans un thread ART.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> BookCoverFlatChanged
        {
            add
            {
                // Lock-free subscription: read the current delegate, build the combined list, and
                // publish it only if no other thread replaced the field in between. Otherwise
                // retry with the value CompareExchange returned. Delegates are immutable, so a
                // lost race never corrupts the list; it only costs one more pass.
                IFWPropertyChangedEventHandler<bool> refOldHandler;
                IFWPropertyChangedEventHandler<bool> refCurrentHandler = this.BookCoverFlatChangedEvent;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<bool> refNewHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.BookCoverFlatChangedEvent, refNewHandler, refOldHandler);
                } while (refCurrentHandler != refOldHandler);
            }
            remove
            {
                // Same compare-and-swap loop as add. Removing a handler that was never added
                // leaves the list as it was, and removing the last one sets the field back to
                // null.
                IFWPropertyChangedEventHandler<bool> refOldHandler;
                IFWPropertyChangedEventHandler<bool> refCurrentHandler = this.BookCoverFlatChangedEvent;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<bool> refNewHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.BookCoverFlatChangedEvent, refNewHandler, refOldHandler);
                } while (refCurrentHandler != refOldHandler);
            }
        }

        /// <summary>
        /// Envoi l'événement BookCoverFlatChanged. Cette méthode peut être appelée dans un thread non ART.
        /// </summary>
        protected void RaiseBookCoverFlatChanged(bool refOldValue, bool refNewValue)
        {
            // Copy the field to a local before the null test, so a handler removed on another
            // thread after the test cannot cause a null call. A handler removed at that moment may
            // still get this one call.
            IFWPropertyChangedEventHandler<bool> refChangedHandler = this.BookCoverFlatChangedEvent;
            if (refChangedHandler != null)
            {
                // Handlers run on the caller's thread. Anything that touches the UI has to
                // dispatch the work itself.
                refChangedHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }





        /// <summary>
        /// Rayon en Px des angles arrondis de la BookCover (ignoré lorsque BookCoverFlat = true)
        /// </summary>
        protected double m_refBookCoverRadius = 5.0;

        /// <summary>
        /// Rayon en Px des angles arrondis de la BookCover (ignoré lorsque BookCoverFlat = true)
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Radius", IsBrowsable = true,
            Category = "Appearance", SubCategory = "Cover style")]
        [IFWComposerRangeConstraint(Min = 0, Max = 20, Precision = 1)]
        public double BookCoverRadius
        {
            get
            {
                return m_refBookCoverRadius;
            }

            set
            {
                // Doubles are compared through IFWMathHelper.Equal, not with ==, so a difference
                // that helper treats as equal neither stores the value nor raises an event. The
                // setter does not clamp to the composer's 0–20 range; that range only holds for
                // edits made through the composer.
                double refOldValue = m_refBookCoverRadius;
                if (!IFWMathHelper.Equal(m_refBookCoverRadius, value))
                {
                    m_refBookCoverRadius = value;
                    NotifyPropertyChanged("BookCoverRadius");
                    RaiseBookCoverRadiusChanged(refOldValue, m_refBookCoverRadius);
                }
            }
        }




        /// <summary>
        /// Evénement déclenché lorsque la propriété BookCoverRadius change sa valeur.
        /// Cet événement ne se déclenche pas obligatoirement dans un thread ART.
        /// </summary>
        private IFWPropertyChangedEventHandler<double> BookCoverRadiusChangedEvent;

        /// <summary>
        /// Evénement déclenché lorsque la propriété BookCoverRadius change sa valeur.
        /// Cet événement ne se déclenche pas obligatoirement dans un thread ART.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> BookCoverRadiusChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<double> refOldHandler;
                IFWPropertyChangedEventHandler<double> refCurrentHandler = this.BookCoverRadiusChangedEvent;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<double> refNewHandler = (IFWPropertyChangedEventHandler<double>)Delegate.Combine(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.BookCoverRadiusChangedEvent, refNewHandler, refOldHandler);
                } while (refCurrentHandler != refOldHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<double> refOldHandler;
                IFWPropertyChangedEventHandler<double> refCurrentHandler = this.BookCoverRadiusChangedEvent;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<double> refNewHandler = (IFWPropertyChangedEventHandler<double>)Delegate.Remove(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.BookCoverRadiusChangedEvent, refNewHandler, refOldHandler);
                } while (refCurrentHandler != refOldHandler);
            }
        }

        /// <summary>
        /// Envoi l'événement BookCoverRadiusChanged. Cette méthode peut être appelée dans un thread non ART.
        /// </summary>
        protected void RaiseBookCoverRadiusChanged(double refOldValue, double refNewValue)
        {
            IFWPropertyChangedEventHandler<double> refChangedHandler = this.BookCoverRadiusChangedEvent;
            if (refChangedHandler != null)
            {
                refChangedHandler(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }





        /// <summary>
        /// Couleur de remplissage de la bookCover
        /// </summary>
        protected IFWColor m_refBookCoverFillColor = new IFWColor("#7F000000");

        /// <summary>
        /// Couleur de remplissage de la bookCover
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Fill color", IsBrowsable = true,
            Category = "Appearance", SubCategory = "Cover style")]
        public IFWColor BookCoverFillColor
        {
            get
            {
                return m_refBookCoverFillColor;
            }

            set
            {
                IFWColor refOldValue = m_refBookCoverFillColor;
                // IFWColor is compared with !=. If that type has no equality operator, this is
                // reference equality, and a new instance with the same colour still counts as a
                // change.
                if (m_refBookCoverFillColor != value)
                {
                    m_refBookCoverFillColor = value;
                    NotifyPropertyChanged("BookCoverFillColor");
                    RaiseBookCoverFillColorChanged(refOldValue, m_refBookCoverFillColor);
                }
            }
        }




        /// <summary>
        /// Evénement déclenché lorsque la propriété BookCoverFillColor change sa valeur.
        /// Cet événement ne se déclenche pas obligatoirement dans un thread ART.
        /// </summary>
        private IFWPropertyChangedEventHandler<IFWColor> BookCoverFillColorChangedEvent;

        /// <summary>
        /// Evénement déclenché lorsque la propriété BookCoverFillColor change sa valeur.
        /// Cet événement ne se déclenche pas obligatoirement dans un thread ART.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> BookCoverFillColorChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<IFWColor> refOldHandler;
                IFWPropertyChangedEventHandler<IFWColor> refCurrentHandler = this.BookCoverFillColorChangedEvent;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<IFWColor> refNewHandler = (IFWPropertyChangedEventHandler<IFWColor>)Delegate.Combine(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.BookCoverFillColorChangedEvent, refNewHandler, refOldHandler);
                } while (refCurrentHandler != refOldHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<IFWColor> refOldHandler;
                IFWPropertyChangedEventHandler<IFWColor> refCurrentHandler = this.BookCoverFillColorChangedEvent;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<IFWColor> refNewHandler = (IFWPropertyChangedEventHandler<IFWColor>)Delegate.Remove(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.BookCoverFillColorChangedEvent, refNewHandler, refOldHandler);
                } while (refCurrentHandler != refOldHandler);
            }
        }

        /// <summary>
        /// Envoi l'événement BookCoverFillColorChanged. Cette méthode peut être appelée dans un thread non ART.
        /// </summary>
        protected void RaiseBookCoverFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWColor> refChangedHandler = this.BookCoverFillColorChangedEvent;
            if (refChangedHandler != null)
            {
                refChangedHandler(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }





        /// <summary>
        /// Couleur de contour de la bookCover
        /// </summary>
        protected IFWColor m_refBookCoverOutlineColor = new IFWColor("#7F000000");

        /// <summary>
        /// Couleur de contour de la bookCover
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Outline color", IsBrowsable = true,
            Category = "Appearance", SubCategory = "Cover style")]
        public IFWColor BookCoverOutlineColor
        {
            get
            {
                return m_refBookCoverOutlineColor;
            }

            set
            {
                IFWColor refOldValue = m_refBookCoverOutlineColor;
                if (m_refBookCoverOutlineColor != value)
                {
                    m_refBookCoverOutlineColor = value;
                    NotifyPropertyChanged("BookCoverOutlineColor");
                    RaiseBookCoverOutlineColorChanged(refOldValue, m_refBookCoverOutlineColor);
                }
            }
        }




        /// <summary>
        /// Evénement déclenché lorsque la propriété BookCoverOutlineColor change sa valeur.
        /// Cet événement ne se déclenche pas obligatoirement dans un thread ART.
        /// </summary>
        private IFWPropertyChangedEventHandler<IFWColor> BookCoverOutlineColorChangedEvent;

        /// <summary>
        /// Evénement déclenché lorsque la propriété BookCoverOutlineColor change sa valeur.
        /// Cet événement ne se déclenche pas obligatoirement dans un thread ART.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> BookCoverOutlineColorChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<IFWColor> refOldHandler;
                IFWPropertyChangedEventHandler<IFWColor> refCurrentHandler = this.BookCoverOutlineColorChangedEvent;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<IFWColor> refNewHandler = (IFWPropertyChangedEventHandler<IFWColor>)Delegate.Combine(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.BookCoverOutlineColorChangedEvent, refNewHandler, refOldHandler);
                } while (refCurrentHandler != refOldHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<IFWColor> refOldHandler;
                IFWPropertyChangedEventHandler<IFWColor> refCurrentHandler = this.BookCoverOutlineColorChangedEvent;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<IFWColor> refNewHandler = (IFWPropertyChangedEventHandler<IFWColor>)Delegate.Remove(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.BookCoverOutlineColorChangedEvent, refNewHandler, refOldHandler);
                } while (refCurrentHandler != refOldHandler);
            }
        }

        /// <summary>
        /// Envoi l'événement BookCoverOutlineColorChanged. Cette méthode peut être appelée dans un thread non ART.
        /// </summary>
        protected void RaiseBookCoverOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWColor> refChangedHandler = this.BookCoverOutlineColorChangedEvent;
            if (refChangedHandler != null)
            {
                refChangedHandler(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }






        /// <summary>
        ///  Booléen permettant d'activer ou non l'affichage de la couverture du livre
        /// </summary>
        protected bool m_refShowBookCover = true;

        /// <summary>
        /// Booléen permettant d'activer ou non l'affichage de la couverture du livre
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show book cover", IsBrowsable = true, Category = "Appearance")]
        public bool ShowBookCover
        {
            get
            {
                return m_refShowBookCover;
            }

            set
            {
                bool refOldValue = m_refShowBookCover;
                if (m_refShowBookCover != value)
                {
                    m_refShowBookCover = value;
                    // Here the virtual hook runs before the binding notification and the event.
                    // Overrides can therefore adjust dependent state first, so bound views and
                    // listeners see it already updated.
                    HandleShowBookCoverChanged(refOldValue, m_refShowBookCover);
                    NotifyPropertyChanged("ShowBookCover");
                    RaiseShowBookCoverChanged(refOldValue, m_refShowBookCover);
                }
            }
        }




        /// <summary>
        /// Evénement déclenché lorsque la propriété ShowBookCover change sa valeur.
        /// Cet événement ne se déclenche pas obligatoirement dans un thread ART.
        /// </summary>
        private IFWPropertyChangedEventHandler<bool> ShowBookCoverChangedEvent;

        /// <summary>
        /// Evénement déclenché lorsque la propriété ShowBookCover change sa valeur.
        /// Cet événement ne se déclenche pas obligatoirement dans un thread ART.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowBookCoverChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<bool> refOldHandler;
                IFWPropertyChangedEventHandler<bool> refCurrentHandler = this.ShowBookCoverChangedEvent;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<bool> refNewHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.ShowBookCoverChangedEvent, refNewHandler, refOldHandler);
                } while (refCurrentHandler != refOldHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<bool> refOldHandler;
                IFWPropertyChangedEventHandler<bool> refCurrentHandler = this.ShowBookCoverChangedEvent;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<bool> refNewHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.ShowBookCoverChangedEvent, refNewHandler, refOldHandler);
                } while (refCurrentHandler != refOldHandler);
            }
        }

        /// <summary>
        /// Envoi l'événement ShowBookCoverChanged. Cette méthode peut être appelée dans un thread non ART.
        /// </summary>
        protected void RaiseShowBookCoverChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> refChangedHandler = this.ShowBookCoverChangedEvent;
            if (refChangedHandler != null)
            {
                refChangedHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Méthode appelée lorsque la valeur de la propriété ShowBookCover change.
        /// Cette méthode peut être appelée dans un thread non ART.
        /// </summary>
        protected virtual void HandleShowBookCoverChanged(bool refOldValue, bool refNewValue)
        {
            return;
        }





        /// <summary>
        /// Booléen permettant d'activer ou non l'affichage des numéros de page
        /// </summary>
        protected bool m_refShowPageNumbers;

        /// <summary>
        /// Booléen permettant d'activer ou non l'affichage des numéros de page
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show page numbers", IsBrowsable = true, Category = "Appearance")]
        public bool ShowPageNumbers
        {
            get
            {
                return m_refShowPageNumbers;
            }

            set
            {
                bool refOldValue = m_refShowPageNumbers;
                if (m_refShowPageNumbers != value)
                {
                    m_refShowPageNumbers = value;
                    // Same order as ShowBookCover: the hook, then the binding notification, then
                    // the event.
                    HandleShowPageNumbersChanged(refOldValue, m_refShowPageNumbers);
                    NotifyPropertyChanged("ShowPageNumbers");
                    RaiseShowPageNumbersChanged(refOldValue, m_refShowPageNumbers);
                }
            }
        }




        /// <summary>
        /// Evénement déclenché lorsque la propriété ShowPageNumbers change sa valeur.
        /// Cet événement ne se déclenche pas obligatoirement dans un thread ART.
        /// </summary>
        private IFWPropertyChangedEventHandler<bool> ShowPageNumbersChangedEvent;

        /// <summary>
        /// Evénement déclenché lorsque la propriété ShowPageNumbers change sa valeur.
        /// Cet événement ne se déclenche pas obligatoirement dans un thread ART.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowPageNumbersChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<bool> refOldHandler;
                IFWPropertyChangedEventHandler<bool> refCurrentHandler = this.ShowPageNumbersChangedEvent;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<bool> refNewHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.ShowPageNumbersChangedEvent, refNewHandler, refOldHandler);
                } while (refCurrentHandler != refOldHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<bool> refOldHandler;
                IFWPropertyChangedEventHandler<bool> refCurrentHandler = this.ShowPageNumbersChangedEvent;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<bool> refNewHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.ShowPageNumbersChangedEvent, refNewHandler, refOldHandler);
                } while (refCurrentHandler != refOldHandler);
            }
        }

        /// <summary>
        /// Envoi l'événement ShowPageNumbersChanged. Cette méthode peut être appelée dans un thread non ART.
        /// </summary>
        protected void RaiseShowPageNumbersChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> refChangedHandler = this.ShowPageNumbersChangedEvent;
            if (refChangedHandler != null)
            {
                refChangedHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Méthode appelée lorsque la valeur de la propriété ShowPageNumbers change.
        /// Cette méthode peut être appelée dans un thread non ART.
        /// </summary>
        protected virtual void HandleShowPageNumbersChanged(bool refOldValue, bool refNewValue)
        {
            return;
        }






        /// <summary>
        /// Direction de lecture du livre
        /// </summary>
        protected IFWReadingDirection m_refReadingDirection;

        /// <summary>
        /// Direction de lecture du livre
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Reading direction", IsBrowsable = true, Category = "Appearance")]
        public IFWReadingDirection ReadingDirection
        {
            get
            {
                return m_refReadingDirection;
            }

            set
            {
                IFWReadingDirection refOldValue = m_refReadingDirection;
                if (m_refReadingDirection != value)
                {
                    m_refReadingDirection = value;
                    // Same hook-first order as the other visible-state flags.
                    HandleReadingDirectionChanged(refOldValue, m_refReadingDirection);
                    NotifyPropertyChanged("ReadingDirection");
                    RaiseReadingDirectionChanged(refOldValue, m_refReadingDirection);
                }
            }
        }




        /// <summary>
        /// Evénement déclenché lorsque la propriété ReadingDirection change sa valeur.
        /// Cet événement ne se déclenche pas obligatoirement dans un thread ART.
        /// </summary>
        private IFWPropertyChangedEventHandler<IFWReadingDirection> ReadingDirectionChangedEvent;

        /// <summary>
        /// Evénement déclenché lorsque la propriété ReadingDirection change sa valeur.
        /// Cet événement ne se déclenche pas obligatoirement dans un thread ART.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWReadingDirection> ReadingDirectionChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<IFWReadingDirection> refOldHandler;
                IFWPropertyChangedEventHandler<IFWReadingDirection> refCurrentHandler = this.ReadingDirectionChangedEvent;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<IFWReadingDirection> refNewHandler = (IFWPropertyChangedEventHandler<IFWReadingDirection>)Delegate.Combine(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.ReadingDirectionChangedEvent, refNewHandler, refOldHandler);
                } while (refCurrentHandler != refOldHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<IFWReadingDirection> refOldHandler;
                IFWPropertyChangedEventHandler<IFWReadingDirection> refCurrentHandler = this.ReadingDirectionChangedEvent;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<IFWReadingDirection> refNewHandler = (IFWPropertyChangedEventHandler<IFWReadingDirection>)Delegate.Remove(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.ReadingDirectionChangedEvent, refNewHandler, refOldHandler);
                } while (refCurrentHandler != refOldHandler);
            }
        }

        /// <summary>
        /// Envoi l'événement ReadingDirectionChanged. Cette méthode peut être appelée dans un thread non ART.
        /// </summary>
        protected void RaiseReadingDirectionChanged(IFWReadingDirection refOldValue, IFWReadingDirection refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWReadingDirection> refChangedHandler = this.ReadingDirectionChangedEvent;
            if (refChangedHandler != null)
            {
                refChangedHandler(this, new IFWPropertyChangedEventArgs<IFWReadingDirection>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Méthode appelée lorsque la valeur de la propriété ReadingDirection change.
        /// Cette méthode peut être appelée dans un thread non ART.
        /// </summary>
        protected virtual void HandleReadingDirectionChanged(IFWReadingDirection refOldValue, IFWReadingDirection refNewValue)
        {
            return;
        }




        /// <summary>
        ///  Booléen permettant d'activer ou non l'affichage de la bande de scroll
        /// </summary>
        protected bool m_refShowScrollIndicator;

        /// <summary>
        /// Booléen permettant d'activer ou non l'affichage de la bande de scroll
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show scroll indicator", IsBrowsable = true, Category = "Controls")]
        public virtual bool ShowScrollIndicator
        {
            get
            {
                return m_refShowScrollIndicator;
            }

            set
            {
                bool refOldValue = m_refShowScrollIndicator;
                if (m_refShowScrollIndicator != value)
                {
                    m_refShowScrollIndicator = value;
                    NotifyPropertyChanged("ShowScrollIndicator");
                    RaiseShowScrollIndicatorChanged(refOldValue, m_refShowScrollIndicator);
                }
            }
        }




        /// <summary>
        /// Evénement déclenché lorsque la propriété ShowScrollIndicator change sa valeur.
        /// Cet événement ne se déclenche pas obligatoirement dans un thread ART.
        /// </summary>
        private IFWPropertyChangedEventHandler<bool> ShowScrollIndicatorChangedEvent;

        /// <summary>
        /// Evénement déclenché lorsque la propriété ShowScrollIndicator change sa valeur.
        /// Cet événement ne se déclenche pas obligatoirement dans un thread ART.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowScrollIndicatorChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<bool> refOldHandler;
                IFWPropertyChangedEventHandler<bool> refCurrentHandler = this.ShowScrollIndicatorChangedEvent;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<bool> refNewHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.ShowScrollIndicatorChangedEvent, refNewHandler, refOldHandler);
                } while (refCurrentHandler != refOldHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<bool> refOldHandler;
                IFWPropertyChangedEventHandler<bool> refCurrentHandler = this.ShowScrollIndicatorChangedEvent;
                do
                {
                    refOldHandler = refCurrentHandler;
                    IFWPropertyChangedEventHandler<bool> refNewHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(refOldHandler, value);
                    refCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.ShowScrollIndicatorChangedEvent, refNewHandler, refOldHandler);
                } while (refCurrentHandler != refOldHandler);
            }
        }

        /// <summary>
        /// Envoi l'événement ShowScrollIndicatorChanged. Cette méthode peut être appelée dans un thread non ART.
        /// </summary>
        protected void RaiseShowScrollIndicatorChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> refChangedHandler = this.ShowScrollIndicatorChangedEvent;
            if (refChangedHandler != null)
            {
                refChangedHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

    }
}
